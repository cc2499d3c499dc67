/*
 * Sends a FixedDocumentSequence to a print queue with an XpsDocumentWriter and supplies print
 * tickets while it writes. The writer raises WritingPrintTicketRequired for the sequence, the
 * documents and each page. The handler applies the caller's ticket at sequence and document level
 * and, with auto orientation, a fresh ticket per page. Page events are counted in
 * m_PageIndexTicketEvent, which assumes they arrive in page order; PrintToQueue resets it, so each
 * call starts at page 0.
 */
using System;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Serialization;
using belveVel.Print;


namespace belveVel.Print {

  sealed class CXpsPrintHelper {

    int  m_PageIndexTicketEvent;
    int  m_PageCount;

    DocumentPaginator m_paginator;
    PrintTicket       m_printTicket;
    bool              m_bAutoOrientation;



    /// <summary>
    /// Writes the document sequence to the queue. The ticket (may be null) applies to the sequence
    /// and its documents; with bAutoOrientation each page gets its own orientation.
    /// </summary>
    public bool PrintToQueue(PrintQueue pq, PrintTicket pt, FixedDocumentSequence ds, bool bAutoOrientation) {
      m_paginator = ds.DocumentPaginator;
      m_printTicket = pt;
      m_bAutoOrientation = bAutoOrientation;
      m_PageIndexTicketEvent = 0;
      m_PageCount = m_paginator.PageCount;
      try {
        var xdwPrint = PrintQueue.CreateXpsDocumentWriter(pq);
        xdwPrint.WritingPrintTicketRequired += xdwPrint_WritingPrintTicketRequired;
        xdwPrint.Write(ds);
        return true;
      }
      catch (Exception ex) {
        CXpsPrint.OnException(ex);
        return false;
      }
    }



    void xdwPrint_WritingPrintTicketRequired(object sender, WritingPrintTicketRequiredEventArgs e) {
      PrintTicket pt;
      DocumentPage dp;

      switch (e.CurrentPrintTicketLevel) {
        case PrintTicketLevel.FixedDocumentPrintTicket:
          // A null ticket leaves the writer's current ticket in place.
          if (m_printTicket != null)
            e.CurrentPrintTicket = m_printTicket;
          break;

        case PrintTicketLevel.FixedDocumentSequencePrintTicket:
          if (m_printTicket != null)
            e.CurrentPrintTicket = m_printTicket;
          break;

        case PrintTicketLevel.FixedPagePrintTicket:
          try {
            if (m_bAutoOrientation) {
              pt = new PrintTicket();
              dp = m_paginator.GetPage(m_PageIndexTicketEvent);
              // A width at least equal to the height means landscape: 842×595 and a square page
              // are landscape, and 595×842 is portrait.
              pt.PageOrientation = (dp.Size.Width >= dp.Size.Height) ? PageOrientation.Landscape : PageOrientation.Portrait;
              e.CurrentPrintTicket = pt;
            }
          }
          catch (Exception ex) {
            CXpsPrint.OnException(ex);
          }
          // Advanced even after an exception, so later pages stay matched to their own index.
          m_PageIndexTicketEvent += 1;
          break;
      }
    }
  }
}
