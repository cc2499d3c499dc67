/*
 * Shows the orders that the supplied data context reports as not finished, in a bindable list for
 * a queue window. The constructor stores the QueueMvcProperties, sets the header and loads the
 * list. The Refresh command reloads the list from the database. The Exit command cancels the token
 * source and raises CloseRequest, which the hosting window handles by closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.ZatcaCashRegSA.DAL.Entities;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;

namespace Resto.Front.Api.ZatcaCashRegSA.PluginWindows
{
    public partial class QueueController : ObservableObject, IDisposable, ICloseable
    {
        [ObservableProperty]
        private ObservableCollection<OrderViewData> _orders = new ObservableCollection<OrderViewData>();

        [ObservableProperty]
        private string _headerText;

        [ObservableProperty]
        private bool _btnSendIsEnabled;

        private readonly QueueMvcProperties _props;
        private readonly CancellationTokenSource _ct = new CancellationTokenSource();

        public event EventHandler CloseRequest;

        protected void RaiseCloseRequest()
        {
            CloseRequest?.Invoke(this, EventArgs.Empty);
        }

        public QueueController()
        {
        }

        public QueueController(QueueMvcProperties args) : this()
        {
            // Wraps the header in single quotes, so "Main" is shown as 'Main'.
            HeaderText = $"'{args.HeaderText}'";
            _props = args;
            // This must run after _props is assigned, because RefreshDb reads _props.Context.
            RefreshDb();

            BtnSendIsEnabled = true;
        }

        public void Dispose()
        {

        }

        private void RefreshDb()
        {
            List<OrderViewData> list = _props
                .Context
                .GetNotFinishedOrders()
                .ToList()
                .Select(s =>
                {
                    // Each stored record keeps its cheque as binary JSON, which is deserialized to
                    // read the time, number, type and sum.
                    var chequeTask = s.ChequeTask.FromJsonBinary<ChequeTask>();
                    // Cancellations and refunds are both labelled REFUND, and every other cheque
                    // is labelled SALE.
                    return new OrderViewData
                    {
                        DateTime = chequeTask.OperationTime,
                        OrderNumber = chequeTask.OrderNumber,
                        OrderType = (chequeTask.IsCancellation || chequeTask.IsRefund) ? "REFUND" : "SALE",
                        ResultSum = chequeTask.ResultSum
                    };
                })
                .OrderBy(s => s.OrderNumber)
                .ToList();
            // Assigning a new collection raises a change notification for Orders, so the bound
            // view picks up the reloaded rows.
            Orders = new ObservableCollection<OrderViewData>(list);
        }

        [RelayCommand]
        private void Exit()
        {
            _ct.Cancel();
            RaiseCloseRequest();
        }

        [RelayCommand]
        private void Refresh()
        {
            RefreshDb();
        }
    }
}
