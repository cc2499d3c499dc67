/*
 * Holds the private key, the CSR, and the compliance and production CSIDs with their passwords and
 * request id, the values stored in the encrypted JSON. Every setter goes through SetField, which
 * raises PropertyChanged only when the value actually changes, so listeners see each change once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement
{
    public class ZatcaCertificates : INotifyPropertyChanged
    {
        /// <summary>
        /// Newtonsoft calls this parameterless constructor and then fills the object through the
        /// public setters, raising PropertyChanged for each non-null value it sets.
        /// </summary>
        [JsonConstructorAttribute]
        public ZatcaCertificates()
        {
            // The fields already start as null, so SetField finds each value unchanged and raises
            // no events.
            ZatcaPrivateKey = ZatcaCsr = ZatcaCsId = ZatcaCsIdPwd = ZatcaProdId = ZatcaProdIdPwd = null;
            ZatcaCsIdReqId = null;
        }

        string zatcaPrivateKey;
        public string ZatcaPrivateKey
        {
            get
            {
                return zatcaPrivateKey;
            }

            set
            {
                SetField(ref zatcaPrivateKey, value);
            }
        }

        string zatcaCsr;
        public string ZatcaCsr
        {
            get
            {
                return zatcaCsr;
            }

            set
            {
                SetField(ref zatcaCsr, value);
            }
        }

        string zatcaCsId;
        public string ZatcaCsId
        {
            get
            {
                return zatcaCsId;
            }

            set
            {
                SetField(ref zatcaCsId, value);
            }
        }

        string zatcaCsIdPwd;
        public string ZatcaCsIdPwd
        {
            get
            {
                return zatcaCsIdPwd;
            }

            set
            {
                SetField(ref zatcaCsIdPwd, value);
            }
        }

        /// <summary>
        /// Nullable, so an absent request id stays null after deserialization instead of becoming
        /// 0.
        /// </summary>
        long? zatcaCsIdReqId;
        public long? ZatcaCsIdReqId
        {
            get
            {
                return zatcaCsIdReqId;
            }

            set
            {
                SetField(ref zatcaCsIdReqId, value);
            }
        }

        string zatcaProdId;
        public string ZatcaProdId
        {
            get
            {
                return zatcaProdId;
            }

            set
            {
                SetField(ref zatcaProdId, value);
            }
        }

        string zatcaProdIdPwd;
        public string ZatcaProdIdPwd
        {
            get
            {
                return zatcaProdIdPwd;
            }

            set
            {
                SetField(ref zatcaProdIdPwd, value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling setter's property name, so the event names the
        /// right property without the setter passing it.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The default comparer compares strings by value and long? by its number, with null
            // equal to null; an equal value returns false and raises no event.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
