/*
 * Produces a temporary copy of an XPS file reduced to a page range, prints it and deletes it. The
 * constructor copies the source into the temp folder and trims it, turning the 1-based inclusive
 * range into 0-based indices. PrintToQueue opens the trimmed copy and delegates to
 * CXpsPrintHelper, and Cleanup must be called afterwards to remove the copy. Failures are reported
 * through CXpsPrint.OnException rather than thrown.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Xml;
using belveVel.Print;



namespace belveVel.Print {

  sealed class CXpsPrintDocExtract {

    string  m_dstDocName;
    string  m_srcDocName;
    int     m_PageCount;

    public CXpsPrintDocExtract(string srcDocName, int nPageMin=1, int nPageMax=9999) {
      m_PageCount = 0;
      m_srcDocName = srcDocName;

      m_dstDocName = Path.GetTempPath() + Guid.NewGuid().ToString() + ".xps";
      try {
        File.Copy(srcDocName, m_dstDocName, true);
        // For example, pages 2..3 become indices 1..2. The trim result is not checked, so an empty
        // extract still reaches PrintToQueue.
        ExtractPages(m_dstDocName, nPageMin-1, nPageMax-1);
      }
      catch (Exception e) {
        m_PageCount = 0;
        CXpsPrint.OnException(e);
      }
    }



    public void Cleanup() {
      DropFile(m_dstDocName);
    }



    public bool PrintToQueue(PrintQueue pq, PrintTicket pt, bool bAutoOrientation=true) {
      try {
        var xdExtract = new XpsDocument(m_dstDocName, FileAccess.Read);
        var dsExtract = xdExtract.GetFixedDocumentSequence();
        var prt = new CXpsPrintHelper();
        var result = prt.PrintToQueue(pq, pt, dsExtract, bAutoOrientation);
        xdExtract.Close();
        return result;
      }
      catch (Exception e) {
        CXpsPrint.OnException(e);
        return false;
      }
    }



    bool ExtractPages(string dstDocName, int MinPage, int MaxPage) {
      const string documentNamespace = "http://schemas.microsoft.com/xps/2005/06";

      /// <code>using packaging API to retrieve the FixedDocumentSequence part </code>
      var package   = Package.Open(dstDocName, FileMode.Open, FileAccess.ReadWrite);
      var document = new XpsDocument(package);

      var sequenceReader = document.FixedDocumentSequenceReader;
      // Only the first FixedDocument is trimmed; any further documents in the sequence stay as
      // they are.
      if (sequenceReader.FixedDocuments.Count == 0) {
        document.Close();
        package.Close();
        return false;
      }

      var documentReader = sequenceReader.FixedDocuments[0];
      var ms = new MemoryStream();
      var writer = new XmlTextWriter(ms, System.Text.Encoding.UTF8);

      // <code>Generate a new FixedDocument containing only the pages in the requested range </code>
      writer.WriteStartDocument();
      writer.WriteStartElement("FixedDocument", documentNamespace);

      for ( var i = 0; i < documentReader.FixedPages.Count; i++ ) {
        var pageReader = documentReader.FixedPages[i];

        // For example, with indices 1..2 on a 5-page document, pages 0, 3 and 4 are removed from
        // the package. Pages 1 and 2 are listed in the new FixedDocument, giving m_PageCount 2.
        if ( i < MinPage || i > MaxPage ) {
          package.DeletePart(pageReader.Uri);
        }
        else {
          writer.WriteStartElement("PageContent");
          writer.WriteAttributeString("Source", pageReader.Uri.ToString());
          writer.WriteEndElement();
          ++m_PageCount;
        }
      }

      writer.WriteEndElement();
      writer.WriteEndDocument();
      writer.Flush();
      writer.Close();
      var bytes = ms.ToArray();
      ms.Close();

      /// <code>Replace the document content with the newly generated document. </code>
      var partFixedDocument = package.GetPart(documentReader.Uri);
      // The XpsDocument is closed before the part stream is opened with FileMode.Create, which
      // replaces the old FixedDocument markup with the generated one.
      document.Close();
      var partStream = partFixedDocument.GetStream(FileMode.Create);
      partStream.Write(bytes, 0, bytes.Length);
      partStream.Close();
      package.Close();
      // True only if at least one page stayed in range.
      return (m_PageCount > 0);
    }



    void DropFile(string bsName) {
      if (bsName != null) {
        try {
          File.Delete(bsName);
        }
        catch (Exception e) {
          CXpsPrint.OnException(e);
        }
      }
    }
  }

}
