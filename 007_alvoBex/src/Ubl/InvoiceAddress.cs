using System.Collections.Generic;
using System.Linq;
using System.Text;
using braveNoHtml.Interfaces.Ubl;

namespace alvoBex.Ubl
{
/// @brief Container for adresses in Ubl-Invoice
public class InvoiceAddress : IXmlInvoiceAddress
  {
      private string m_Id;
      private string m_Name;
      private string m_Street;
      private string m_ZipCode;
      private string m_City;
      private string m_Contact;
      private string m_VatId;

      /// @brief Id of issuer of the invoice (may be the creditor)
      public string   Id     { get { return(m_Id==null ? "" : m_Id); }
                               set { m_Id = value; } }
                               
      /// @brief Name of issuer of the invoice (may be the creditor)
      public string   Name     { get { return(m_Name==null ? "" : m_Name); }
                                 set { m_Name = value; } }
      
      /// @brief Street of issuer of the invoice
      public string   Street   { get { return(m_Street==null ? "" : m_Street); }
                                 set { m_Street = value; } }
      
      /// @brief Zipcode of issuer of the invoice
      public string   ZipCode  { get { return(m_ZipCode==null ? "" : m_ZipCode); }
                                 set { m_ZipCode = value; } }
      
      /// @brief City of issuer of the invoice
      public string   City     { get { return(m_City==null ? "" : m_City); }
                                 set { m_City = value; } }
      /// @brief Contact of issuer of the invoice
      public string   Contact  { get { return(m_Contact==null ? "" : m_Contact); }
                                 set { m_Contact = value; } }
      
      /// @brief EU-Id of issuer of the invoice
      public string   VatId    { get { return(m_VatId==null ? "" : m_VatId); }
                                 set { m_VatId = value; } }

      /** @brief Infos from address as multiline string 
       *
       *  @return List of Name, Contact, Street, Zipcode and City, Id and VatId (on separate lines).
       */
      public string GetInfo() {
         // Lines are separated by CR LF and fields by a tab after the label; zip code and city
         // share one line separated by a space.
         StringBuilder sbResult = new StringBuilder();
         sbResult.AppendFormat("Name:\t{0}\r\n", Name);
         sbResult.AppendFormat("Contact:\t{0}\r\n", Contact);
         sbResult.AppendFormat("Strasse:\t{0}\r\n", Street);
         sbResult.AppendFormat("Plz+Ort:\t{0} {1}\r\n", ZipCode, City);
         sbResult.AppendFormat("Id:\t{0}\r\n", Id);
         sbResult.AppendFormat("USt-Ident:\t{0}\r\n", VatId);
         return (sbResult.ToString());
      }
      
   }
}
