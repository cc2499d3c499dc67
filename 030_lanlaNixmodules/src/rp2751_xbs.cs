/*
 * Prints a service protocol for the order in mBelegNr. Page 1 carries the address, header values,
 * subject and order text, and every page starts with the item heading. Execute lists all items and
 * then any stored signature images. OnBeforePageClose ends the last page with Sterne and every
 * other page with a continuation line, using m_IsLastPage set by Execute. When RegisterIt is true,
 * OnAfterExecute converts the output to PDF and attaches that PDF to the order once.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp2751_xbs : IReportModule,IReportModuleEvents
    {
        public IReportHost HostObject { get; set; }

        /// <summary>
        /// Set by Execute right before the closing SeitenFuss, so only that page prints Sterne.
        /// </summary>
        private bool m_IsLastPage = false;
        private bool m_RegisterOutput = false;

        /// <summary>
        /// Kept as a field because OnAfterExecute and Unterschriften read Ident and the object and
        /// installation ids from it.
        /// </summary>
        private IReportRecord m_recAuftrag;

        public bool Execute()
        {
            if (HostObject.IsVar("RegisterIt"))
            {
                m_RegisterOutput = HostObject.EvalBool("$[RegisterIt]");
            }

            if (!HostObject.IsVar("mRepTitle"))
            {
                HostObject.DefineVariable2("mRepTitle","c,250,0");
            }
            if (HostObject.IsEmpty("mRepTitle"))
            {
                // Only an empty title is replaced, so a caller-provided mRepTitle stays.
                HostObject.Set("mRepTitle","Serviceprotokoll");
            }

            m_recAuftrag = HostObject.DefineRecord("recAuftrag","WARTUNGSAUFTRAEGE",11,20,HostObject.EvalString("$[mBelegNr<20]"));
            HostObject.DefineRecord("recObject","WARTUNGSOBJEKTE",0,8,HostObject.EvalString("$[recAuftrag.ObjektId>8]"));
            HostObject.DefineRecord("recKunde","ADRESSSTAMM",0,15,HostObject.EvalString("$[recAuftrag.KdNr<15]"));
            HostObject.DefineRecord("recEinheit","Mengeneinheiten",0,0,"");

            HostObject.LoadAdditionalResources("/d");
            HostObject.PaperDefinition("PaperDefinition");
            HostObject.DokumentStart();

            HostObject.SeitenKopf();
            Posten();
            Unterschriften();

            m_IsLastPage = true;
            HostObject.SeitenFuss();

            HostObject.DokumentEnde();

            return true;
        }

        /// <summary>
        /// The order text is printed from this page-start handler, so on page 1 it lands between
        /// the header blocks and the item heading.
        /// </summary>
        public void OnAfterPageStart()
        {
            if (HostObject.EvalInt("$[Seite]") == 1)
            {
                HostObject.Set("VorlaufLabel1","Kundennummer");
                HostObject.Set("VorlaufValue1","$[recAuftrag.KdNr]");
                HostObject.Set("VorlaufLabel2","Datum");
                HostObject.Set("VorlaufValue2","$[recAuftrag.Datum]");
                HostObject.Set("VorlaufLabel3","Projekt");
                HostObject.Set("VorlaufValue3","$[recAuftrag.PrjNr]");
                HostObject.Set("VorlaufLabel4","Termin");
                HostObject.Set("VorlaufValue4","$[recAuftrag.Termin]");
                HostObject.Set("VorlaufLabel5","Monteur");
                HostObject.Set("VorlaufValue5","$[recAuftrag.Monteur]");
                HostObject.ProcessDestAddress("recKunde");
                HostObject.ProcessResource("Adresse");
                HostObject.ProcessResource("Vorlauf");
                HostObject.ProcessResource("Betreff");

                AuftragsText();

                if (HostObject.EvalInt("$[Seite]") == 1)
                {
                    HostObject.ProcessResource("PostenKopf");
                }
            }
            else
            {
                // Pages after the first repeat the item heading at their top.
                HostObject.ProcessResource("PostenKopf");
            }
        }

        public void OnBeforePageClose()
        {
            if (m_IsLastPage)
            {
                HostObject.ProcessResource("Sterne");
            }
            else
            {
                int Seite = HostObject.EvalInt("$[Seite]") + 1;
                string expr = "Fortsetzung auf Seite " + Seite;
                HostObject.Set("Zeile", "$[ZlMax] - 1");
                HostObject.ProcessRTextLine(expr, false);
            }
        }

        public void OnAfterExecute(string szOutFileName)
        {
            if (m_RegisterOutput)
            {
                // Keeps path and base name and replaces everything after the last dot, e.g.
                // out\a.prn becomes out\a.pdf.
                string pdfFName = szOutFileName.Substring(0,szOutFileName.LastIndexOf('.')) + ".pdf";

                try
                {
                    HostObject.ConvertToPdf(szOutFileName,pdfFName);
                }
                catch (System.Exception ex)
                {
                    HostObject.Confirm(ex.Message);
                    return;
                }

                string stamp = HostObject.RegisterFileReference(pdfFName);
                string custom = ((int)m_recAuftrag.Get("Ident")).ToString().PadLeft(8);
                IReportRecord RecAnhang = HostObject.DefineRecord("recAnhang9999","WartungsAnhang",0,8,custom);

                // An existing row with this stamp stops the insert; otherwise the new LfdNr is the
                // last visited row's number plus one, or 1 when the order has no attachments.
                int LfdNr = 0;
                while (!RecAnhang.Eof)
                {
                    if ((string)RecAnhang.Get("Stamp") == stamp) return;
                    LfdNr = (int)RecAnhang.Get("LfdNr");
                    RecAnhang.GoNext();
                }

                string fname = System.IO.Path.GetFileName(pdfFName);
                // Takes the text after the last dot of the file name, here the pdf extension.
                string ext = fname.Substring(fname.LastIndexOf('.') + 1);

                ++LfdNr;
                RecAnhang.Set("AuftragId",m_recAuftrag.Get("Ident"));
                RecAnhang.Set("PosNr",0);
                RecAnhang.Set("LfdNr",LfdNr);
                RecAnhang.Set("ObjektId",m_recAuftrag.Get("ObjektId"));
                RecAnhang.Set("AnlagenId",m_recAuftrag.Get("AnlagenId"));
                RecAnhang.Set("Stamp",stamp);
                RecAnhang.Set("OrgName",fname);
                RecAnhang.Set("Extension",ext);
                RecAnhang.Insert();
            }
        }

        private void AuftragsText()
        {
            string Custid = "AUF" + m_recAuftrag.Get("Ident").ToString().PadLeft(15);
            string Te1Text = HostObject.ReadMasterDataTextBlob(25,"AU",Custid);
            Te1Text = Te1Text.Replace("\r","").TrimEnd('\n');

            if (!string.IsNullOrEmpty(Te1Text))
            {
                HostObject.LineFeed(1);
                string[] lines = Te1Text.Split('\n');
                foreach (string Text in lines)
                {
                    HostObject.CheckPageSpace(2);
                    HostObject.ProcessLTextLine(Text);
                }
            }
        }

        /// <summary>
        /// Prints every item of the order with no Check filter, requesting 2 to 4 lines per item:
        /// 2, plus one each for Bez2 and Merkmal.
        /// </summary>
        private void Posten()
        {
            IReportRecord RecPosten = HostObject.DefineRecord("recPosten","WartungsPosten",0,8,HostObject.EvalString("$[recAuftrag.Ident>8]"));
            while (!RecPosten.Eof)
            {
                HostObject.VariablesPush();

                int offZeile2 = !HostObject.IsEmpty("recPosten.Bez2") ? 1 : 0;
                int offZeile3 = !HostObject.IsEmpty("recPosten.Merkmal") ? 1 : 0;
                int posHight = 2 + offZeile2 + offZeile3;

                HostObject.CheckPageSpace(posHight);

                HostObject.FindRecord("recEinheit",HostObject.EvalString("$[recPosten.Einheit>4]"));

                HostObject.DefineVariable2("PostenStatus","c,10,0");
                // MfrDone takes precedence: x when done, - when failed, otherwise PostenStatus is
                // left as just defined.
                if ((bool)RecPosten.Get("MfrDone"))
                {
                    HostObject.Set("PostenStatus","x",false);
                }
                else if ((bool)RecPosten.Get("MfrFail"))
                {
                    HostObject.Set("PostenStatus","-",false);
                }

                HostObject.ProcessResource("PostenZeile");
                if (offZeile2 > 0)
                {
                    HostObject.ProcessResource("PostenZeile2");
                }

                if (offZeile3 > 0)
                {
                    HostObject.ProcessResource("PostenZeile3");
                }

                HostObject.VariablesPop();
                RecPosten.GoNext();
            }
        }

        /// <summary>
        /// Searches the order's attachments for the two signature images and prints whichever were
        /// found between two Line resources.
        /// </summary>
        private void Unterschriften()
        {
            string img_monteur = null;
            string img_kunde = null;

            HostObject.VariablesPush();

            string custom = ((int)m_recAuftrag.Get("Ident")).ToString().PadLeft(8);
            IReportRecord RecAnhang = HostObject.DefineRecord("recAnhang9998","WartungsAnhang",0,8,custom);
            // Stops as soon as both images are found; until then a later file of the same name
            // overwrites the earlier export.
            while (!RecAnhang.Eof && (string.IsNullOrEmpty(img_monteur) || string.IsNullOrEmpty(img_kunde)))
            {
                // The name is stripped of any directory and lower-cased, so Unterschrift-Kunde.JPG
                // also matches.
                string orgname = System.IO.Path.GetFileName((string)RecAnhang.Get("OrgName")).ToLowerInvariant();
                string stamp = (string)RecAnhang.Get("Stamp");

                // Rows without a stamp cannot be exported and are skipped.
                if (!string.IsNullOrEmpty(stamp))
                {
                    switch (orgname)
                    {
                    case "unterschrift-monteur.jpg":
                        img_monteur = HostObject.ExportFileReference(stamp);
                        break;
                    case "unterschrift-kunde.jpg":
                        img_kunde = HostObject.ExportFileReference(stamp);
                        break;
                    }
                }

                RecAnhang.GoNext();
            }

            HostObject.VariablesPop();

            // With no image found, nothing is printed, not even the lines.
            if (!string.IsNullOrEmpty(img_monteur) || !string.IsNullOrEmpty(img_kunde))
            {
                // Eight lines are requested before the first Line so that the lines and images are
                // printed as one block.
                HostObject.CheckPageSpace(8);

                HostObject.ProcessResource("Line");

                if (!string.IsNullOrEmpty(img_monteur))
                {
                    HostObject.ProzessImage(0.0,50.0,5,false,img_monteur);
                }

                if (!string.IsNullOrEmpty(img_kunde))
                {
                    HostObject.ProzessImage(50.0,50.0,5,true,img_kunde);
                }

                HostObject.ProcessResource("Line");
            }
        }
    }
}
