/*
 * Wraps the mengine60 and meedit60 engines in a COM-visible class that converts between raw MARC,
 * MARC-in-mnemonic text, MARC21 XML and XSLT-transformed XML, for both files and strings. A
 * typical conversion method creates a new mengine60 instance and copies this object's
 * CorrectMaskedMnemonics and CorrectSmartQuotes settings onto it, plus the temp path and XSLT
 * engine choice where needed. It then makes one engine call, stores the engine's error code in
 * GetError (or -99 if the call throws), and asks the engine to clean its temp files. The string
 * variants write the input to a temp file from helpers.GenerateTempFile, run the file-based engine
 * call, read the output file back and delete both files. Delete_Field and Add_Field edit mnemonic
 * text line by line; raw MARC is converted to mnemonics first and converted back afterwards. A
 * group of small stream helpers passes StreamReader and StreamWriter objects to COM callers as
 * plain objects and turns exceptions into sentinel return values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using mengine60;

namespace MARCEngine7
{
    /// <summary>
    /// COM sees this class through MARC21_Interface, because no class interface is generated, and
    /// its events come from MARC21_Events. Settings made through the properties stay on this
    /// instance and are copied onto each engine. Every engine is a local variable of the method
    /// that creates it.
    /// </summary>
    [ComVisible(true), Guid("CBE7EB04-EFDC-4411-9631-22A268A9E501"), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces(typeof(MARC21_Events))]
    public class MARC21 : MARC21_Interface, IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool) so that a second disposal returns at once; IsDisposed reports it.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Backing field for GetError. Most conversion methods reset it to 0 on entry, then set it
        /// to the engine's lErr or to -99 when the engine call throws.
        /// </summary>
        private int pError = 0;
        /// <summary>
        /// MMakerEx and ReadMARC21XMLStream map their def, marc8 and utf8 flags to these same
        /// numbers (1, 3 and 2) before calling the engine.
        /// </summary>
        public const int MARC8_SET = 3;
        public const int DEFAULT_SET = 1;
        public const int UTF8_SET = 2;
        /// <summary>
        /// Values for Set_XSLT_Engine. The stored int is cast to mengine60.XSLT_ENGINE when an
        /// engine is configured, and the default pxslt of 1 equals MSXML.
        /// </summary>
        public const int MSXML = 1;
        public const int SAXON = 2;

        public MARC21()
        {
        }

        /// <summary>
        /// Any exception from helpers.DeleteTempFiles is swallowed, so this call never fails for a
        /// COM caller.
        /// </summary>
        public void CleanTempFiles()
        {
            try
            {
                helpers.DeleteTempFiles();
            }
            catch { }
        }

        public bool IsDisposed()
        {
            return disposed;
        }

        /// <summary>
        /// Deletes helper temp files first, then runs Dispose(true), which calls DeleteTempFiles
        /// again unless the object is already disposed. Exceptions from both steps are swallowed.
        /// SuppressFinalize stops the finalizer from running Dispose(false) later for an object
        /// that was disposed explicitly.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // this should clean up all temp files used by the engine object, and an further secondary objects in turn
                try
                {
                    helpers.DeleteTempFiles();
                }
                catch { }
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch { }
        }   // public void Dispose() ...

        /// <summary>
        /// Idempotent: after the first call the flag makes later calls return at once. Only the
        /// disposing path, reached from Dispose(), touches helpers; the finalizer path only sets
        /// the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed == true) { return; }

            // this should clean up all temp files used by the engine object, and an further secondary objects in turn
            if (disposing == true)
            {
                helpers.DeleteTempFiles();
            }

            // regardless of anything else, set disposed flag to True to ensure that nothing is executed after calling Dispose()
            this.disposed = true;
        }   // Tidy Up

        /// <summary>
        /// Runs only if Dispose() was not called. Passing false means no helper cleanup is done
        /// from the finalizer thread.
        /// </summary>
        ~MARC21()
        {
            Dispose(false);
        }

        /// <summary>
        /// ToString(3) keeps only major.minor.build of this assembly's version and drops the
        /// revision number.
        /// </summary>
        public string MarcEngine_Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
        }

        /// <summary>
        /// Unlike MarcFileEx and the other engine wrappers, this neither resets GetError nor sets
        /// the engine temp path, and it has no try/catch, so engine exceptions reach the caller.
        /// The code page is handed to CharacterConversion unchanged.
        /// </summary>
        public void ConvertFile(string Source, string Dest, int codepage)
        {
            mengine60.mengine60 mrc = new mengine60.mengine60();

            mrc.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            mrc.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            mrc.CharacterConversion(Source, Dest, codepage);
            mrc.CleanTempFiles();
        }

        /// <summary>
        /// Copied onto each engine's ReplaceSmartCharacters; the default is true through
        /// pfixsmartchars.
        /// </summary>
        public bool CorrectSmartQuotes
        {
            get
            {
                return pfixsmartchars;
            }
            set
            {
                pfixsmartchars = value;
            }
        }   // Correct Smart Quotes from Word documents ...

        /// <summary>
        /// Copied onto each engine's CorrectIncorrectMnemonics; the default is true through
        /// pCorrectmnemonics.
        /// </summary>
        public bool CorrectMaskedMnemonics
        {
            get
            {
                return pCorrectmnemonics;
            }
            set
            {
                pCorrectmnemonics = value;
            }
        }   // Correct Masked Mnemonics {##} = {}

        /// <summary>
        /// XML2XML, ReadMARC21XMLStream, ReadMARC21XML, XML2MARC, MARC2XML_Stream and MARC2XML cast
        /// the stored int to mengine60.XSLT_ENGINE. No range check happens here, so any int reaches
        /// that cast.
        /// </summary>
        public int Set_XSLT_Engine
        {
            get
            {
                return pxslt;
            }
            set
            {
                pxslt = value;
            }
        }

        /// <summary>
        /// Empty by default; each engine receives it as local_TempPath.
        /// </summary>
        private string pTempPath = "";
        /// <summary>
        /// Filled from the engine's XSLTError only when XML2XML or XML2MARC return normally; no
        /// other method clears it, so it can still hold text from an earlier call.
        /// </summary>
        private string pgXSLTError = "";    // v1.0.5.1 - Aug 23 2021
        private int pxslt = 1;

        public bool IsMARC21
        {
            get
            {
                return pismarc21;
            }
            set
            {
                pismarc21 = value;
            }
        }   // original methods write results as MARC21 or Marc in Mnemonics all generic methods to work with any MARC variant, types are CDF, XML - MARCMaker 3.x
        private bool pismarc21 = true;
        private bool pCorrectmnemonics = true;
        private bool pfixsmartchars = true;

        /// <summary>
        /// The setter also assigns helpers.pTempPath, a static reached through the type name. The
        /// value is therefore shared through helpers as well as held on this instance.
        /// </summary>
        public string SetTempPath
        {
            get
            {
                return pTempPath;
            }
            set
            {
                pTempPath = value;
                helpers.pTempPath = value;
            }
        }

        public string XSLTError
        {
            get
            {
                return pgXSLTError;
            }
            set
            {
                pgXSLTError = value;
            }
        }

        /// <summary>
        /// Settable so COM callers can clear it. Most conversion methods overwrite it on entry, so
        /// it reflects only the latest such call.
        /// </summary>
        public int GetError
        {
            get
            {
                return pError;
            }
            set
            {
                pError = value;
            }
        }

        /// <summary>
        /// Delegates with flag def, which MarcFileEx maps to engine mode 1. The ToString calls
        /// return the same strings, and a null path throws here before any engine is created.
        /// </summary>
        public int MarcFile(string sSource, string sDest)
        {
            return MarcFileEx(sSource.ToString(), sDest.ToString(), Convert.ToInt32(MarcFile_Enums.def));           // function with fewer parameters, leveraging variant with more options, in valid COM call in VB6 (!)  -  June 5th 2017
        }   // ReadMARC would be interpreted as reserved word...

        /// <summary>
        /// Converts raw MARC to the destination with the engine's ReadMarc. Returns the engine's
        /// record count, or -1 (with GetError -99) when the engine throws.
        /// </summary>
        public int MarcFileEx(string sSource, string sDest, int lFlag)       // added flag to set nature (if known) of input data ...
        {
            int nRec = 0;
            int lErr = 0;
            int ltemp = Convert.ToInt32(1);
            GetError = 0;
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            m.local_TempPath = this.SetTempPath;

            try
            {
                // Translates the public MarcFile_Enums order (def 0, marc8 1, utf8 2, raw 3) into
                // the engine's mode numbers 1, 5, 4 and 2. For example, lFlag 2 (utf8) becomes 4.
                // Any other int casts to an unnamed enum value and falls to default, mode 1.
                switch ((MarcFile_Enums)lFlag)
                {
                    case MarcFile_Enums.def:
                        ltemp = Convert.ToInt32(1);
                        break;
                    case MarcFile_Enums.marc8:
                        ltemp = Convert.ToInt32(5);
                        break;
                    case MarcFile_Enums.utf8:
                        ltemp = Convert.ToInt32(4);
                        break;
                    case MarcFile_Enums.raw:
                        ltemp = Convert.ToInt32(2);
                        break;
                    default:
                        ltemp = Convert.ToInt32(1);
                        break;
                }
                // sSource and sDest go by ref, but they are this method's parameters, so a change
                // the engine makes to them is not seen by the COM caller.
                nRec = m.ReadMarc(ref sSource, ref sDest, out lErr, ltemp);
            }
            catch
            {
                // -1 together with -99 marks a thrown engine call, as distinct from an engine
                // error reported through lErr alongside a normal count.
                GetError = -99;
                return -1;
            }
            // lErr is stored even when records were converted, so callers need both the return
            // count and GetError to judge the outcome.
            GetError = lErr;
            m.CleanTempFiles();
            return nRec;
        }   // ReadMARC with options ...

        public int MMaker(string sSource, string sDest)
        {
            // Uses flag def, which MMakerEx maps to engine mode 1.
            return MMakerEx(sSource, sDest, Convert.ToInt32(MMaker_Enums.def));
        }   // function with fewer parameters, leveraging variant with more options, in valid COM call in VB6 (!)  -  June 5th 2017

        /// <summary>
        /// Flags read by MMakerEx and ReadMARC21XMLStream: def 0, marc8 1, utf8 2.
        /// </summary>
        public enum MMaker_Enums
        {
            def = 0,
            marc8,
            utf8
        };
        /// <summary>
        /// Shares the first three values with MMaker_Enums and adds raw = 3. ChangeStringEncoding
        /// also compares its code-page arguments against marc8 (1) and utf8 (2).
        /// </summary>
        public enum MarcFile_Enums      // added raw flag to instruct method to expect raw MARC21 or MARC8 data ... not MARC-in-Mnemonic format ...
        {
            def = 0,
            marc8,
            utf8,
            raw
        };
        /// <summary>
        /// Converts MARC-in-mnemonic text to MARC with ReadMnemonic. Error reporting and cleanup
        /// follow MarcFileEx.
        /// </summary>
        public int MMakerEx(string sSource, string sDest, int lFlag)
        {
            int nRec = 0;
            int lErr = 0;
            int ltemp = 1;
            GetError = 0;
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            m.local_TempPath = this.SetTempPath;

            try
            {
                // Maps def 0 to 1, marc8 1 to 3 and utf8 2 to 2, the same numbers as DEFAULT_SET,
                // MARC8_SET and UTF8_SET. Any other value falls back to 1.
                switch ((MMaker_Enums)lFlag)
                {
                    case MMaker_Enums.def:
                        ltemp = 1;
                        break;
                    case MMaker_Enums.marc8:
                        ltemp = 3;
                        break;
                    case MMaker_Enums.utf8:
                        ltemp = 2;
                        break;
                    default:
                        ltemp = 1;
                        break;
                }
                nRec = m.ReadMnemonic(ref sSource, ref sDest, out lErr, ltemp);
            }
            catch
            {
                GetError = -99;
                return -1;
            }
            GetError = lErr;
            m.CleanTempFiles();
            return nRec;
        }   // ReadMARC with options ...

        public int XMLFile(string sSource, string sDest)
        {
            // Always requests namespaced output by passing true for bNamespace.
            return MARC2MARC21XML(sSource, sDest, true);
        }   // MARC to MARC21 [XML] formatted document or its canonical form for Namespace compliance ...

        /// <summary>
        /// String-to-string form of MARC2MARC21XML. sMARC is written to temp1, ReadMARCXML writes
        /// MARC21 XML to temp2, and temp2 is read back as the result. Returns an empty string with
        /// GetError -99 when the engine throws.
        /// </summary>
        public string MARC2MARC21XML_Stream(string sMARC, bool bNamespace, int lFlag = 1)       // how to handle UTF8 is not resolved here ..
        {
            int lErr = 0;
            string sReturn = "";
            GetError = 0;

            string temp1 = helpers.GenerateTempFile(".tmp");
            string temp2 = helpers.GenerateTempFile(".tmp");

            using (mengine60.mengine60 m = new mengine60.mengine60())
            {
                m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
                m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
                m.local_TempPath = this.SetTempPath;

                StreamWriter sw = null;
                // Unless lFlag 2 forces UTF-8, the file encoding depends on the content: UTF-8 if
                // the engine's RecognizeUTF8 returns 1 for the text, otherwise code page 1252.
                // UTF8Encoding(false) writes no byte-order mark ahead of the record data.
                if (lFlag != 2)
                {
                    if (ContainsUnicodeCharacter(sMARC))
                    {
                        sw = new StreamWriter(temp1, false, new UTF8Encoding(false));
                    }
                    else
                    {
                        sw = new StreamWriter(temp1, false, Encoding.GetEncoding(1252));
                    }
                }
                else
                {
                    sw = new StreamWriter(temp1, false, new UTF8Encoding(false));
                }

                // The writer must be closed before the engine opens temp1; otherwise buffered text
                // might not yet be on disk.
                sw.Write(sMARC);
                sw.Close();

                try
                {
                    // The record count the engine returns is ignored here; only lErr is kept for
                    // GetError.
                    m.ReadMARCXML(ref temp1, ref temp2, bNamespace, out lErr);
                }
                catch
                {
                    GetError = -99;
                    m.CleanTempFiles();
                    return "";
                }

                // Always read back as UTF-8 with byte-order-mark detection off, whichever encoding
                // was used to write the input.
                StreamReader sr = new StreamReader(temp2, Encoding.UTF8, false);
                sReturn = sr.ReadToEnd();
                sr.Close();

                // A failure to delete either temp file is ignored; the result string is already in
                // memory.
                try
                {
                    File.Delete(temp1);
                    File.Delete(temp2);
                }
                catch { }

                GetError = lErr;
                m.CleanTempFiles();
            }
            return sReturn;
        }

        /// <summary>
        /// File-to-file MARC to MARC21 XML. bNamespace goes to the engine unchanged, and the return
        /// value is the engine's count or -1 on an exception.
        /// </summary>
        public int MARC2MARC21XML(string sSource, string sDest, bool bNamespace)       // how to handle UTF8 is not resolved here ..
        {
            int lErr = 0;
            int nRec = 0;
            GetError = 0;
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            m.local_TempPath = this.SetTempPath;

            try
            {
                nRec = m.ReadMARCXML(ref sSource, ref sDest, bNamespace, out lErr);
            }
            catch
            {
                GetError = -99;
                m.CleanTempFiles();
                return -1;
            }
            GetError = lErr;
            m.CleanTempFiles();
            return nRec;
        }   // XMLFile with string paths

        public int XMLtoXML(string sSource, string sDest, string sXSLTPath)
        {
            // Alias that forwards all three paths unchanged.
            return XML2XML(sSource, sDest, sXSLTPath);
        }   // XML2XML with any XSLT with string paths

        /// <summary>
        /// Applies a caller-supplied XSLT file to an XML file through ReadXMLtoXML, using the
        /// processor chosen by Set_XSLT_Engine. The engine's XSLTError is copied only when the call
        /// returns normally, so after an exception XSLTError keeps its earlier value.
        /// </summary>
        public int XML2XML(string sSource, string sDest, string sXSLTPath)
        {
            GetError = 0;
            int nRec = 0;
            int lErr = 0;
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            m.Set_XSLT_Engine = (mengine60.mengine60.XSLT_ENGINE)pxslt;
            m.local_TempPath = this.SetTempPath;

            try
            {
                nRec = m.ReadXMLtoXML(ref sSource, ref sDest, ref sXSLTPath, out lErr);
                this.XSLTError = m.XSLTError;
            }
            catch
            {
                GetError = -99;
                m.CleanTempFiles();
                return -1;
            }
            GetError = lErr;
            m.CleanTempFiles();
            return nRec;
        }

        /// <summary>
        /// Passes an XML string, a stylesheet and bRemote to the engine's ReadMARCXMLStreamtoMARC
        /// and returns its string output; this method itself uses no temp files. lFlag is mapped as
        /// in MMakerEx.
        /// </summary>
        public string ReadMARC21XMLStream(string sXML, string sXSLT, bool bRemote, int lFlag)
        {
            int lErr = 0;
            int lltemp = 1;
            GetError = 0;
            string output = "";
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            m.Set_XSLT_Engine = (mengine60.mengine60.XSLT_ENGINE)pxslt;
            m.local_TempPath = this.SetTempPath;

            try
            {
                // Same mapping as MMakerEx. If the mapping block throws, the empty catch keeps
                // lltemp at 1.
                switch ((MMaker_Enums)lFlag)
                {
                    case MMaker_Enums.def:
                        lltemp = 1;
                        break;
                    case MMaker_Enums.marc8:
                        lltemp = 3;
                        break;
                    case MMaker_Enums.utf8:
                        lltemp = 2;
                        break;
                    default:
                        lltemp = 1;
                        break;
                }
            }
            catch { }           // keep defaults ...

            try
            {
                // Re-reads the string's code-page 1252 bytes as UTF-8. For example, the two
                // characters 'Ã©' (bytes C3 A9 in 1252) become 'é'. Characters that 1252 cannot
                // hold do not survive this round trip, and bytes that are not valid UTF-8 decode
                // to the replacement character.
                Byte[] bytes = Encoding.GetEncoding(1252).GetBytes(sXML);    // Encoding.Default  
                sXML = System.Text.Encoding.UTF8.GetString(bytes);

                output = m.ReadMARCXMLStreamtoMARC(sXML, sXSLT, bRemote, out lErr, lltemp);

                // Only in mode 1 is the engine's output decoded the same way a second time; with
                // the marc8 or utf8 flags it is returned exactly as the engine produced it.
                if (lltemp == 1)        // must be in user defined encoding 1252 - we should have that after ConvertMARCtoMARCXML_Stream ?
                {
                    Byte[] src_bytes = Encoding.GetEncoding(1252).GetBytes(output);
                    output = Encoding.UTF8.GetString(src_bytes);
                }
            }
            catch
            {
                GetError = -99;
                m.CleanTempFiles();
                return "";
            }
            GetError = lErr;
            m.CleanTempFiles();
            return output;
        }   // parse a converted XML stream back to MARC21 XML (aka MARCXML) with any XSLT with stream only ...

        public int MARCXMLtoMARC(string sSource, string sDest, string XSLT)
        {
            // Flag 1 is passed straight to ReadMARCXMLtoMARC; it is not remapped through
            // MMaker_Enums.
            return ReadMARC21XML(sSource, sDest, XSLT, Convert.ToInt32(1));
        }   // Parse MARC21 XML document back to MARC21 in MARCMaker Mnemonic format ...

        /// <summary>
        /// Unlike MMakerEx, this method gives lFlag to ReadMARCXMLtoMARC without translation, so
        /// callers must pass the engine's own mode number.
        /// </summary>
        public int ReadMARC21XML(string sSource, string sDest, string sXSLT, int lFlag)
        {
            int nRec = 0;
            int lErr = 0;
            GetError = 0;
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            m.local_TempPath = this.SetTempPath;
            m.Set_XSLT_Engine = (mengine60.mengine60.XSLT_ENGINE)pxslt;

            try
            {
                nRec = m.ReadMARCXMLtoMARC(ref sSource, ref sDest, ref sXSLT, out lErr, lFlag);
            }
            catch
            {
                GetError = -99;
                m.CleanTempFiles();
                return -1;
            }
            GetError = lErr;
            m.CleanTempFiles();
            return nRec;
        }   // ReadMARCX with options ...

        public int XMLtoMARC(string sSource, string sDest, string sXSLT, string sMARCXSLT)
        {
            // Uses flag 1, passed to XML2MARC unchanged.
            return XML2MARC(sSource, sDest, sXSLT, sMARCXSLT, Convert.ToInt32(1));
        }

        /// <summary>
        /// Passes both stylesheet paths and lFlag unchanged to ReadXMLtoMARC, with the processor
        /// from Set_XSLT_Engine. As in XML2XML, XSLTError is copied only after a normal return.
        /// </summary>
        public int XML2MARC(string sSource, string sDest, string sXSLT, string sMARCXSLT, int lFlag)
        {
            int nRec = 0;
            int lErr = 0;
            GetError = 0;
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            m.local_TempPath = this.SetTempPath;
            m.Set_XSLT_Engine = (mengine60.mengine60.XSLT_ENGINE)pxslt;

            try
            {
                nRec = m.ReadXMLtoMARC(ref sSource, ref sDest, ref sXSLT, ref sMARCXSLT, out lErr, lFlag);
                this.XSLTError = m.XSLTError;
            }
            catch
            {
                GetError = -99;
                m.CleanTempFiles();
                return -1;
            }
            GetError = lErr;
            m.CleanTempFiles();
            return nRec;
        }   // transform XML with any XML XSLT (external) to MARC21 XML with provided external MARC21 XML XSLT file

        /// <summary>
        /// Unlike MARC2MARC21XML_Stream, the input is always written as 1252 with no Unicode check,
        /// and the output is read only if the engine created temp2. If temp2 is missing the result
        /// is an empty string while GetError still holds lErr.
        /// </summary>
        public string MARC2XML_Stream(string sMARC, string sXSLT)
        {
            int lErr = 0;
            GetError = 0;
            string sReturn = "";

            string temp1 = helpers.GenerateTempFile(".tmp");
            string temp2 = helpers.GenerateTempFile(".tmp");

            StreamWriter sw = new StreamWriter(temp1, false, Encoding.GetEncoding(1252));   // Encoding.Default
            sw.Write(sMARC);
            sw.Close();

            using (mengine60.mengine60 m = new mengine60.mengine60())
            {
                m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
                m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
                m.local_TempPath = this.SetTempPath;
                m.Set_XSLT_Engine = (mengine60.mengine60.XSLT_ENGINE)pxslt;                                                       // v1.0.5 Dec 28 2020 - added missing select of XSLT v1 engine

                try
                    {
                        m.ReadMARCtoXML(ref temp1, ref temp2, ref sXSLT, out lErr);
                    }
                    catch
                    {
                        // On an exception both temp files are removed here before the empty result
                        // is returned; deletion errors are ignored.
                        GetError = -99;
                        try
                        {
                            File.Delete(temp1);
                            File.Delete(temp2);
                        }
                        catch { }
                        m.CleanTempFiles();
                        return "";
                    }
                    GetError = lErr;
                    if (File.Exists(temp2))
                    {
                        StreamReader sr = new StreamReader(temp2, Encoding.UTF8, false);
                        sReturn = sr.ReadToEnd();
                        sr.Close();
                    }

                    try
                    {
                        File.Delete(temp1);
                        File.Delete(temp2);
                    }
                    catch { }
                    m.CleanTempFiles();
                }

            return sReturn;
        }   // vb6 value to Marc21 XML with XSLT from file or CDATA stream ... must be provided as MARC21 XML stylesheet ...

        /// <summary>
        /// File-to-file form of MARC2XML_Stream: ReadMARCtoXML with the chosen XSLT processor.
        /// Returns the record count, or -1 on an exception.
        /// </summary>
        public int MARC2XML(string sSource, string sDest, string sXSLT)
        {
            int lErr = 0;
            int nRec = 0;
            GetError = 0;
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            m.local_TempPath = this.SetTempPath;
            m.Set_XSLT_Engine = (mengine60.mengine60.XSLT_ENGINE)pxslt;

            try
            {
                nRec = m.ReadMARCtoXML(ref sSource, ref sDest, ref sXSLT, out lErr);
            }
            catch
            {
                GetError = -99;
                m.CleanTempFiles();
                return -1;
            }
            GetError = lErr;
            m.CleanTempFiles();
            return nRec;
        }   // vb6 value to Marc21 XML with XSLT from file ...

        /// <summary>
        /// No try/catch and no GetError update: the engine's return value is passed through, and
        /// records goes to Split_MARCFile as given.
        /// </summary>
        public int MARCSplit(string sSource, string sDest, int records)
        {
            int nRec = 0;
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            nRec = m.Split_MARCFile(ref sSource, ref sDest, records);
            m.CleanTempFiles();
            return nRec;
        }   // split out many linked records into individual records ... In CDF mode just adds a fake file for override in CONVERT ...

        /// <summary>
        /// The engine's Join_MARCFile result is not returned, and exceptions reach the caller.
        /// </summary>
        public void MARCJoin(string sSource, string sDest)
        {
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            m.Join_MARCFile(ref sSource, ref sDest);
        }   // undo split ...

        /// <summary>
        /// IsMARC 1 selects the engine's MARC mode and any other value turns it off. A header is
        /// always requested, and the using block disposes the engine after CleanTempFiles.
        /// </summary>
        public string Export_Tabbed_MARC_Stream(string str, string sArgs, int IsMARC = 1)
        {

            bool loption = false;
            if (IsMARC == 1) { loption = true; } else { loption = false; }
            string sReturn = "";
            using (mengine60.mengine60 m = new mengine60.mengine60())
            {
                m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
                m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
                sReturn = m.Delimited_Output_Stream(ref str, ref sArgs, loption, true);
                m.CleanTempFiles();
            }
            return sReturn;

        }   // generate tabbed output ...


        /// <summary>
        /// Inverts the engine's convention: an engine result of 0 is returned as 1, and any other
        /// engine result is stored in GetError and 0 is returned. GetError is not reset first, so
        /// after a success it keeps whatever an earlier call left.
        /// </summary>
        public int Export_Tabbed_MARC(string sSource, string sArgs, string sDest, int IsMARC = 1)
        {
            int rs = 0;
            bool loption = false;
            if (IsMARC == 1) { loption = true; } else { loption = false; }
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            rs = m.Delimited_Output(ref sSource, ref sDest, ref sArgs, loption, true);
            if (rs != 0) { GetError = rs; }
            if (rs == 0) { return 1; }
            return 0;

        }   // generate tabbed output ...

        /// <summary>
        /// Same as Export_Tabbed_MARC_Stream, except the MARC mode and the header are chosen by the
        /// caller.
        /// </summary>
        public string Delimited_Output_Stream(string str, string sArgs, bool IsMarc, bool bHeader = true)
        {

            string sReturn = "";
            using (mengine60.mengine60 m = new mengine60.mengine60())
            {
                m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
                m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
                sReturn = m.Delimited_Output_Stream(ref str, ref sArgs, IsMarc, bHeader);
                m.CleanTempFiles();
            }
            return sReturn;

        }   // generate tabbed output ...

        /// <summary>
        /// String form of Delete_Field. The record text goes to a 1252 temp file, Delete_Field
        /// edits that file in place, and the file is read back only when at least one line was
        /// removed.
        /// </summary>
        public string Delete_Field_Stream(string sMARC, string sFields)
        {
            bool lCDFUTF8 = false;
            string sTemp = helpers.GenerateTempFile(".tmp");
            mengine60.mengine60 me = new mengine60.mengine60();
            me.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            me.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            // engine can perform this on its own ...
            if (me.RecognizeUTF8(sMARC.ToCharArray()) == 1)
            {
                lCDFUTF8 = true;                                                    //Test for UTF-8 characters

                Byte[] Src_bytes = Encoding.UTF8.GetBytes(sMARC);
                Byte[] Converted_bytes = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(1252), Src_bytes);
                sMARC = Encoding.GetEncoding(1252).GetString(Converted_bytes);
                // Deconvert UTF-8 to MARC8
                Byte[] src_bytes2 = Encoding.UTF8.GetBytes(sFields);
                Byte[] converted_bytes2 = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(1252), src_bytes2);
                sFields = Encoding.GetEncoding(1252).GetString(converted_bytes2);
            }

            StreamWriter sw = new StreamWriter(sTemp, false, Encoding.GetEncoding(1252));               // Encoding.Default
            sw.Write(sMARC);
            sw.Close();

            // Returns the number of removed lines, -99 if the temp file is missing, or -1 if
            // sFields is empty or contains no '='.
            int lCount = Delete_Field(sTemp, sFields);

            string sResult = "";
            // Zero deletions or an error code give an empty string, not the unchanged input. For
            // example, a field list matching nothing returns "".
            if (lCount > 0)
            {
                StreamReader sr = new StreamReader(sTemp, Encoding.GetEncoding(1252), false);                  // Encoding.Default
                sResult = sr.ReadToEnd();
                sr.Close();
            }
            try
            {
                if (File.Exists(sTemp))         // system test here ...
                {
                    File.Delete(sTemp);
                }
            }
            catch { }

            if (lCDFUTF8)       // convert to UTF-8 before returning ...                                                                        // test result set encoding ...
            {
                Byte[] src_bytes = Encoding.GetEncoding(1252).GetBytes(sResult);                                    // Encoding.Default
                Byte[] converted_bytes = Encoding.Convert(Encoding.GetEncoding(1252), Encoding.UTF8, src_bytes);
                sResult = System.Text.Encoding.UTF8.GetString(converted_bytes);
            }

            me.CleanTempFiles();

            return sResult;

        }   // Delete_Field using MARC-in-Mnemonics file ...

        /// <summary>
        /// sFields is a tab-separated list of line prefixes, for example "=650\t=245". Each
        /// non-blank line that starts with any prefix is dropped and counted once. Blank lines are
        /// always written back, so the blank lines that separate records survive.
        /// </summary>
        public int Delete_Field(string sSource, string sFields)
        {
            int lTotal = 0;
            if (!File.Exists(sSource)) { return -99; }
            if (sFields.Length == 0 || sFields.IndexOf("=") < 0) { return -1; }

            string sTemp = "";
            string sOrg = sSource;
            mengine60.mengine60 me = new mengine60.mengine60();
            me.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            me.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            bool lgCDF = false;
            // A file whose first five characters are digits is treated as raw MARC. It is
            // converted to mnemonics in a temp file, edited there, and converted back to the
            // original path after the edit.
            if (IsMARC(sSource))           // Esoteric char parsing and mnemonic markup ...
            {
                lgCDF = true;
                sTemp = helpers.GenerateTempFile(".tmp");
                int lError = 0;
                // If ReadMarc reports no records, sSource stays the original path and the line
                // edit below works on that file as it is.
                if (me.ReadMarc(ref sSource, ref sTemp, out lError) > 0)
                {
                    sSource = sTemp;
                }
            }
            string sBackupTempFile = helpers.GenerateTempFile(".tmp");
                                                                                                                                                     
            // The copy is the input while sSource is rewritten, so the StreamWriter can truncate
            // the working file without losing unread lines.
            File.Copy(sSource, sBackupTempFile, true);
            string[] arrFields = sFields.Split(("\t").ToCharArray());
            string sLineField = "";
            StreamReader sr = new StreamReader(sBackupTempFile, Encoding.GetEncoding(1252));                                // Encoding.Default
            StreamWriter sw = new StreamWriter(sSource, false, Encoding.GetEncoding(1252));                                 // Encoding.Default

            while (sr.Peek() > -1)
            {
                sLineField = sr.ReadLine();
                if (sLineField.Trim().Length > 0)
                {
                    foreach (string sField in arrFields)     // array has many Fields
                    {
                        // The first matching prefix ends the scan; clearing sLineField marks the
                        // line as removed for the check below.
                        if (sLineField.StartsWith(sField))
                        {
                            lTotal = lTotal + 1;
                            sLineField = "";
                            break;      //exit a foreach loop
                        }
                    }
                    if (sLineField.Length > 0)                                    // write back only "kept" lines 
                    {
                        sw.WriteLine(sLineField);
                    }                                                                // if len = 0 then this sLine has been removed, otherwise write it out...
                }
                else
                {
                    sw.WriteLine(sLineField);
                }
            }

            sr.Close();
            sw.Close();
            // ReadMnemonic writes the edited mnemonic file back to the original path (sOrg), then
            // the mnemonic temp file is deleted.
            if (lgCDF)
            {
                int lError = 0;
                me.ReadMnemonic(ref sSource, ref sOrg, out lError);            // revert back to CDF, including mnemonics markup
                try
                {
                    File.Delete(sTemp);
                } catch { }
            }
            try
            {
                File.Delete(sBackupTempFile);
            }
            catch { }

            me.CleanTempFiles();

            return lTotal;
        }   // Delete_Field using MARC-IN-Mnemonics file ...

        /// <summary>
        /// Mirrors Delete_Field_Stream, calling Add_Field on the temp file. It ends with Dispose on
        /// the engine instead of CleanTempFiles.
        /// </summary>
        public string Add_Field_Stream(string sMARC, string sFields)
        {
            bool lCDFUTF8 = false;
            string sTemp = helpers.GenerateTempFile(".tmp");
            mengine60.mengine60 me = new mengine60.mengine60();
            me.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            me.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            // engine can perform this on its own ...
            if (me.RecognizeUTF8(sMARC.ToCharArray()) == 1)
            {
                lCDFUTF8 = true;                                                    //Test for UTF-8 characters

                Byte[] Src_bytes = Encoding.UTF8.GetBytes(sMARC);
                Byte[] Converted_bytes = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(1252), Src_bytes);
                sMARC = Encoding.GetEncoding(1252).GetString(Converted_bytes);

                // Deconvert UTF-8 to MARC8
                Byte[] src_bytes2 = Encoding.UTF8.GetBytes(sFields);
                Byte[] converted_bytes2 = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(1252), src_bytes2);
                sFields = Encoding.GetEncoding(1252).GetString(converted_bytes2);
            }

            StreamWriter sw = new StreamWriter(sTemp, false, Encoding.GetEncoding(1252));           // Encoding.Default
            sw.Write(sMARC);
            sw.Close();

            // Add_Field returns the number of records it wrote, so any input with at least one
            // record produces output.
            int lCount = Add_Field(sTemp, sFields);

            string sResult = "";
            if (lCount > 0)
            {
                StreamReader sr = new StreamReader(sTemp, Encoding.GetEncoding(1252), false);          // Encoding.Default
                sResult = sr.ReadToEnd();
                sr.Close();
            }
            try
            {
                if (File.Exists(sTemp))         // system test here ...
                {
                    File.Delete(sTemp);
                }
            }
            catch { }

            if (lCDFUTF8)       // convert to UTF-8 before returning ...
            {
                Byte[] src_bytes = Encoding.GetEncoding(1252).GetBytes(sResult);            // Encoding.Default
                Byte[] converted_bytes = Encoding.Convert(Encoding.GetEncoding(1252), Encoding.UTF8, src_bytes);
                sResult = System.Text.Encoding.UTF8.GetString(converted_bytes);
            }

            try
            {
                me.Dispose();
            }
            catch { }
            return sResult;

        }   // Add_Field stream with MARC-IN-Mnemonics file ...

        /// <summary>
        /// Treats blank-line-separated groups of lines as records. Each tab-separated new field is
        /// inserted before the first existing line whose three-character tag (characters 1 to 3,
        /// after a leading character such as '=') is numerically higher, and fields not placed that
        /// way are appended to the end of the record. The same set of new fields is added to every
        /// record.
        /// </summary>
        public int Add_Field(string sSource, string sFields)
        {
            int lTotal = 0;
            ArrayList cData = new ArrayList();
            if (!File.Exists(sSource)) { return -99; }
            if (sFields.Length == 0 || sFields.IndexOf("=") < 0) { return -1; }

            string sTemp = "";
            string sOrg = sSource;
            mengine60.mengine60 me = new mengine60.mengine60();
            me.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            me.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            bool lgCDF = false;
            if (IsMARC(sSource))           // Esoteric char parsing and mnemonic markup ...
            {
                lgCDF = true;
                sTemp = helpers.GenerateTempFile(".tmp");
                int lError = 0;
                if (me.ReadMarc(ref sSource, ref sTemp, out lError) > 0)
                {
                    sSource = sTemp;
                }
            }
            string sBackupFileTemp = helpers.GenerateTempFile(".tmp");
            File.Copy(sSource, sBackupFileTemp, true);
            string[] arrFields = sFields.Split(("\t").ToCharArray());
            // Sorting matters because an inserted field takes position i and later fields are
            // compared against it. Trace: record [LDR, =245, =650] with new fields =100 and =500.
            // At i=1, =100 < 245 gives [LDR, =100, =245, =650]; =500 is not below =100 or 245. At
            // i=3, 500 < 650 gives [LDR, =100, =245, =500, =650].
            Array.Sort(arrFields);
            string sFieldLine = "";
            StreamReader sr = new StreamReader(sBackupFileTemp, Encoding.GetEncoding(1252));                    // Encoding.Default
            StreamWriter sw = new StreamWriter(sSource, false, Encoding.GetEncoding(1252));                     // Encoding.Default

            while (sr.Peek() > -1)
            {
                sFieldLine = sr.ReadLine();
                // A record ends at a blank line or at the last line of the file; in the latter
                // case that last line is first added to the record if it is not blank.
                if (sFieldLine.Trim().Length == 0 || (sr.Peek() == -1))           // at the end of record, EOF has been reached, or an empty field has been found
                {
                    if (sFieldLine.Trim().Length > 0)
                    {
                        cData.Add(sFieldLine);      // last field before end of file
                    }
                    string[] arrTmp = new string[arrFields.Length];
                    Array.Copy(arrFields, arrTmp, arrFields.Length);
                    // Starting at i = 1 means nothing is ever inserted before the record's first
                    // line.
                    for (int i = 1; i < cData.Count; i++)    // localize for the fields to insert (sorted)
                    {
                        for (int j = 0; j < arrTmp.Length; j++)
                        {
                            if ((arrTmp[j].Trim().Length > 0))
                            {
                                // Lines with a non-numeric tag, such as a leader line, are skipped
                                // by IsNumeric. A line or field shorter than four characters makes
                                // Substring throw.
                                if (IsNumeric(arrTmp[j].Substring(1, 3)) && IsNumeric(cData[i].ToString().Substring(1, 3)))
                                {
                                    if (Convert.ToInt32(arrTmp[j].Substring(1, 3)) < Convert.ToInt32(cData[i].ToString().Substring(1, 3)))
                                    {
                                        cData.Insert(i, arrTmp[j]);
                                        arrTmp[j] = "";            // scwitch off field ...
                                    }
                                }
                            }
                        }   // find spot for insert ...
                    }           // insert to end of cData - natural order ...
                    foreach (string f in arrTmp)
                    {
                        if (f != "")
                        {
                            cData.Add(f);
                        }
                    }
                    // Writes the record's lines followed by an empty line as the separator. lTotal
                    // counts records, not inserted fields.
                    String sCopyToTemp = String.Join(Environment.NewLine, cData.ToArray(typeof(string)) as string[]);
                    sw.WriteLine(sCopyToTemp);
                    lTotal = lTotal + 1;
                    sw.WriteLine();
                    cData.Clear();      // reset for next record ...
                }
                else
                {
                    cData.Add(sFieldLine);      // add to collection
                }
            }

            sr.Close();
            sw.Close();
            // ReadMnemonic writes the edited mnemonics back to the original path (sOrg) as MARC,
            // and sSource is then deleted.
            if (lgCDF)
            {
                int lError = 0;
                me.ReadMnemonic(ref sSource, ref sOrg, out lError);                            // Revert to CDF with mnemonics markup
                try
                {
                    File.Delete(sSource);
                }catch { }
            }
            try
            {
                File.Delete(sBackupFileTemp);
            } catch { }

            me.CleanTempFiles();

            return lTotal;
        }   //  Add_Field with new data,... ascending order insertion, in a stream ...

        public string UnEscapeEntities(string sString)
        {
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            // The CatchEntities result is normalized to NFC, so a base letter followed by a
            // combining mark becomes one precomposed character, e.g. 'e' plus U+0301 becomes 'é'.
            String smText = m.CatchEntities(sString, 2, false, true).Normalize(NormalizationForm.FormC);
            m.CleanTempFiles();
            return smText;
        }

        /// <summary>
        /// Char.IsNumber accepts any Unicode numeric character, not only ASCII digits, so a string
        /// such as "²" passes. An empty string returns false.
        /// </summary>
        private bool IsNumeric(string s)
        {
            if (s.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < s.Length; i++)
            {
                if (!Char.IsNumber(s[i]))
                {
                    return false;
                }
            }
            return true;
        }   //  Is A String Numeric

        /// <summary>
        /// The code-page arguments are first compared with MarcFile_Enums.marc8 (1) and utf8 (2),
        /// which stand for 1252 and UTF-8; any other value is used as a real code page. Each branch
        /// encodes with the source page, converts the bytes and decodes with the target. The
        /// returned string therefore differs from the input only where a character has no mapping
        /// in one of the two pages. For example, (1252, 65001) takes the last branch.
        /// </summary>
        public string ChangeStringEncoding(string sString, int dCodePage, int fCodePage)
        {
            if (dCodePage == Convert.ToInt32(MarcFile_Enums.marc8))                                                   //  Hex2Dec(&H6F00)
            {
                if (fCodePage == Convert.ToInt32(MarcFile_Enums.utf8))
                {
                    Byte[] srcBytes = Encoding.GetEncoding(1252).GetBytes(sString.ToCharArray());                     // Encoding.Default
                    Byte[] convertedBytes = Encoding.Convert(Encoding.GetEncoding(1252), Encoding.UTF8, srcBytes);
                    return Encoding.UTF8.GetString(convertedBytes);
                }
                else
                {
                    Byte[] srcBytes = Encoding.GetEncoding(1252).GetBytes(sString.ToCharArray());                     // Encoding.Default
                    Byte[] convertedBytes = Encoding.Convert(Encoding.GetEncoding(1252), Encoding.GetEncoding(fCodePage), srcBytes);
                    return Encoding.GetEncoding(fCodePage).GetString(convertedBytes);
                }
            }
            else if (dCodePage == Convert.ToInt32(MarcFile_Enums.utf8))
            {
                if (fCodePage == Convert.ToInt32(MarcFile_Enums.marc8))
                {
                    Byte[] srcBytes = Encoding.UTF8.GetBytes(sString.ToCharArray());
                    Byte[] convertedBytes = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(1252), srcBytes);
                    return Encoding.GetEncoding(1252).GetString(convertedBytes);
                }
                else
                {
                    Byte[] srcBytes = Encoding.UTF8.GetBytes(sString.ToCharArray());
                    Byte[] convertedBytes = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(fCodePage), srcBytes);
                    return Encoding.GetEncoding(fCodePage).GetString(convertedBytes);
                }
            }
            else
            {
                Byte[] srcBytes = Encoding.GetEncoding(dCodePage).GetBytes(sString.ToCharArray());
                Byte[] convertedBytes = Encoding.Convert(Encoding.GetEncoding(dCodePage), Encoding.GetEncoding(fCodePage), srcBytes);
                return Encoding.GetEncoding(fCodePage).GetString(convertedBytes);
            }
        }

        /// <summary>
        /// Writes sMARC to temp1 and runs ReadMarc into temp2, returning temp2 read as UTF-8. lFlag
        /// 1 chooses UTF-8 or 1252 from the content, lFlag 2 forces UTF-8, and any other value
        /// forces 1252. GetError is not updated here.
        /// </summary>
        public string MARC2Stream(string sMARC, int lFlag = 1)              // 1 means expecting signaling Unicode characters or 5F escaped source 5Fx00 ... adjust by including UTF-8 flag ...
        {
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;

            string temp1 = helpers.GenerateTempFile(".tmp");
            string temp2 = helpers.GenerateTempFile(".tmp");

            StreamWriter sw = null;
            if (lFlag == 1)      // legacy version - work with default codepage unless signaling Unicode within strings sent across ...
            {
                if (ContainsUnicodeCharacter(sMARC))
                {
                    sw = new StreamWriter(temp1, false, new UTF8Encoding(false));
                }
                else
                {
                    sw = new StreamWriter(temp1, false, Encoding.GetEncoding(1252));
                }
            }
            else if (lFlag == 2)        // UTF-EightFOLD
            {
                sw = new StreamWriter(temp1, false, new UTF8Encoding(false));
            }
            else
            { sw = new StreamWriter(temp1, false, Encoding.GetEncoding(1252)); }

            sw.Write(sMARC);            // work with user supplied UTF-8
            sw.Close();
            int lError = 0;
            int nRec = m.ReadMarc(ref temp1, ref temp2, out lError);

            string sReturn = "";
            // The output is read only when ReadMarc reports at least one record; otherwise the
            // result is an empty string.
            if (nRec > 0)
            {
                StreamReader sr = new StreamReader(temp2, Encoding.UTF8, false);
                sReturn = sr.ReadToEnd();
                sr.Close();
            }

            try
            {
                File.Delete(temp1);
                File.Delete(temp2);
            }
            catch { }
            m.CleanTempFiles();
            return sReturn;
        }   // convert MARC-in-Mnemonics stream to a native encoding MARC21 stream ...

        /// <summary>
        /// Builds a separate engine just for RecognizeUTF8; only a return of 1 counts as true.
        /// </summary>
        public bool ContainsUnicodeCharacter(string input)
        {
            mengine60.mengine60 mm = new mengine60.mengine60();
            mm.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            mm.ReplaceSmartCharacters = this.CorrectSmartQuotes;
            if (mm.RecognizeUTF8(input.ToCharArray()) == 1) { return true; }
            return false;
        }   // Check string for any chars of concern ...

        /// <summary>
        /// The input is always written with Encoding.UTF8, which puts a byte-order mark at the
        /// start of the new file. ReadMnemonic's output is read as 1252 unless lFlag is 2, and an
        /// empty string is returned when no record was produced.
        /// </summary>
        public string Mnemonic2Stream(string sMnemonic, int lFlag = 1)          // 1 means signaling Unicode characters or 5F escaped source 5Fx00 ... adjust by including UTF-8 flag ...
        {
            mengine60.mengine60 m = new mengine60.mengine60();
            m.CorrectIncorrectMnemonics = this.CorrectMaskedMnemonics;
            m.ReplaceSmartCharacters = this.CorrectSmartQuotes;

            string temp1 = helpers.GenerateTempFile(".tmp");
            string temp2 = helpers.GenerateTempFile(".tmp");

            StreamWriter sw = new StreamWriter(temp1, false, Encoding.UTF8);
            sw.Write(sMnemonic);
            sw.Close();

            int lError = 0;
            int nRec = m.ReadMnemonic(ref temp1, ref temp2, out lError);

            string sReturn = "";
            if (nRec > 0)
            {
                StreamReader sr = null;
                if (lFlag != 2)
                {
                    sr = new StreamReader(temp2, Encoding.GetEncoding(1252));
                }
                else
                {
                    sr = new StreamReader(temp2, new UTF8Encoding(false));                 // even default codepang is 1252, UTF-8 signaling char is OK, etc...
                }
                sReturn = sr.ReadToEnd();
                sr.Close();
            }

            try
            {
                File.Delete(temp1);
                File.Delete(temp2);
            }
            catch { }
            m.CleanTempFiles();
            return sReturn;
        }   // convert MARC-in-Mnemonics stream to a native encoding MARC21 stream ...

        /// <summary>
        /// Builds a GUID-named path in the system temp folder; the file itself is not created.
        /// </summary>
        private string GetTempFilePathWithExtension(string extension)
        {
            var path = System.IO.Path.GetTempPath();
            var fileName = Guid.NewGuid().ToString() + extension;
            return System.IO.Path.Combine(path, fileName);
        }

        /// <summary>
        /// True when the first five characters are digits; a string shorter than five characters
        /// makes the indexer throw.
        /// </summary>
        private bool IsMARCString(string sSource)
        {
            for (int i = 0; i < 5; i++)
            {
                if (!Char.IsNumber(sSource[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads up to 1024 characters as 1252 and applies the five-digit test. A file shorter than
        /// five characters leaves '\0' in the unread slots, which fails Char.IsNumber, so such a
        /// file counts as not MARC.
        /// </summary>
        private bool IsMARC(string sSource)
        {
            char[] cArr = new Char[1024];
            FileStream fs = new FileStream(sSource, FileMode.Open);
            StreamReader sr = new StreamReader(fs, Encoding.GetEncoding(1252));
            sr.Read(cArr, 0, 1024);                         // read one, and as many chars, as I want ..
            sr.Close();
            fs.Close();
            for (int i = 0; i < 5; i++)
            {
                if (!Char.IsNumber(cArr[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts either a real code page or the flag style used elsewhere: 0 and 1 become 1252, 2
        /// becomes 65001 (UTF-8), and other values are used as given. Returns null if the file is
        /// missing or the reader cannot be created, so COM callers must check for null before
        /// ReadLine or ReadAll.
        /// </summary>
        public object OpenReadStream(string sPath, int codepage = 65001)
        {
            switch (codepage)
            {
                case 0:
                    codepage = 1252;
                    break;
                case 1:
                    codepage = 1252;
                    break;
                case 2:
                    codepage = 65001;
                    break;
            }
            if (!File.Exists(sPath)) { return null; }
            try
            {
                // The false argument turns off byte-order-mark detection, so the chosen code page
                // is always used.
                return new StreamReader(sPath, Encoding.GetEncoding(codepage), false);       // false by default is "do now set the encoding from the file"                      
            }
            catch { return null; }
        }

        /// <summary>
        /// On failure the exception text is returned as the result string instead of being thrown.
        /// </summary>
        public string ReadAll(object StreamObject)
        {
            try
            {
                return ((StreamReader)(StreamObject)).ReadToEnd();
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Returns null both at end of stream and on any failure, such as a closed reader or an
        /// object that is not a StreamReader.
        /// </summary>
        public string ReadLine(object StreamObject)
        {
            try
            {
                return ((StreamReader)(StreamObject)).ReadLine();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false if the object is null, is not a StreamReader, or Close throws.
        /// </summary>
        public bool CloseReadStream(object StreamObject)
        {
            try
            {
                ((StreamReader)(StreamObject)).Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false if the object is null, is not a StreamWriter, or Close throws.
        /// </summary>
        public bool CloseWriteStream(object StreamObject)
        {
            try
            {
                ((StreamWriter)(StreamObject)).Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes at the writer's current position; whether that is the end of an existing file
        /// depends on the append flag given to OpenStreamWriter.
        /// </summary>
        public bool Write(object StreamObject, string data)
        {
            try
            {
                ((StreamWriter)(StreamObject)).Write(data);              // append to end of existing file
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The default 65001 is UTF-8; a writer from Encoding.GetEncoding(65001) puts a byte-order
        /// mark at the start of a new or overwritten file. Returns null when the writer cannot be
        /// created.
        /// </summary>
        public object OpenStreamWriter(string path, bool append = false, int codepage = 65001)
        {
            try
            {
                return new StreamWriter(path, append, Encoding.GetEncoding(codepage));              // append to end of existing file
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// -1 means end of stream and -2 means the peek itself failed, so a loop such as "while
        /// Peek &gt; -1" ends in both cases.
        /// </summary>
        public int Peek(object StreamObject)                // returns first 16-bit UTF-16 character of peeked record in honor of valid XML ...
        {
            try
            {
                return ((StreamReader)(StreamObject)).Peek();
            }
            catch
            {
                return -2;
            }
        }

        /// <summary>
        /// Collects non-blank lines until a blank line follows at least one of them; leading blank
        /// lines are skipped. At end of stream the partial record is returned, and "" means nothing
        /// was left. Each kept line is re-ended with Environment.NewLine.
        /// </summary>
        public string ReadNextMnemonicRecord(object StreamObject)
        {
            string sLine = "";
            string sRecord = "";
            while (((StreamReader)(StreamObject)).Peek() > -1)
            {
                sLine = ((StreamReader)(StreamObject)).ReadLine();
                if (sLine.Trim().Length > 0)
                {
                    sRecord = sRecord + sLine + Environment.NewLine;
                }
                else                                    // pick up what we read only ...
                {
                    if (sRecord.Trim().Length > 0)      // new line check for nested non blank CR/LF/ControlCode ...
                    {
                        return sRecord;
                    }
                }
                // Got record terminator, so deliver to target result stream
            }
            return sRecord;     // may be incomplete ...
        }

        /// <summary>
        /// Reads blocks of up to 1024 characters until the collected text contains character 29
        /// (0x1D), the record terminator, and returns everything up to and including it. If the
        /// stream ends without that character, the collected text is dropped and "" is returned.
        /// </summary>
        public string ReadNextMARCRecord(object StreamObject)
        {
            string sLine = "";
            int charsRead = -1;
            StringBuilder sb = new StringBuilder();
            int lPos = 0;
            char[] sbuffer = new char[1024];
            while (((StreamReader)(StreamObject)).Peek() > -1)
            {
                charsRead = ((StreamReader)(StreamObject)).Read(sbuffer, 0, 1024);
                sb.Append(sbuffer, 0, charsRead);
                // The whole collected text is searched after every block, so a terminator that
                // arrives in a later block is still found.
                lPos = sb.ToString().IndexOf(((char)29));
                while (lPos > -1)                               // test for \1D inside of any returned characters ...
                {
                    sLine = sb.ToString().Substring(0, lPos + 1);      // add the terminator ...
                    // After removing the returned record, the base stream is moved back by the
                    // byte count of the characters left in sb, as measured in the reader's current
                    // encoding, so that those characters can be read again on the next call.
                    sb.Remove(0, sLine.Length);
                    ((StreamReader)(StreamObject)).BaseStream.Seek(-((StreamReader)(StreamObject)).CurrentEncoding.GetByteCount(sb.ToString()), SeekOrigin.Current);
                    return sLine;
                }
                // Got record terminator, so deliver to target result stream
            }
            return "";     // may be incomplete ...
        }

        /// <summary>
        /// arr_options[0] is not read. [1] is the condition, [2] the rule and [3] an integer
        /// option; [4] and [5], if present, are booleans passed as the lgsub and lgpun flags. A
        /// non-numeric [3], a value that is not a boolean, or an array shorter than four elements
        /// throws to the caller.
        /// </summary>
        public string DeleteField(string smarc, string[] arr_options, out int lCount)
        {
            meedit60.meedit60 m = new meedit60.meedit60("");

            int iop = 0;
            bool lgsub = false;
            bool lgpun = false;
            string deleteCondn = arr_options[1];
            string deleteRule = arr_options[2];
            iop = Convert.ToInt32(arr_options[3]);        // structured convenience call by Custom Action ...
            if (arr_options.Length > 4)                               // Better because sequential call without screen image with different flags ...
            {
                lgsub = Convert.ToBoolean(arr_options[4]);
                if (arr_options.Length > 5) { lgpun = Convert.ToBoolean(arr_options[5]); }
                if (arr_options.Length > 6) { Convert.ToBoolean(arr_options[6]); }
            }
            int lp = 0;
            string resultSet = m.DeleteField(ref smarc, ref deleteCondn, ref deleteRule, iop, lgsub , lgpun, out lp, false);
            lCount = lp;
            return resultSet;
        }   // poor man's ILS, manifested call to useful dll

        /// <summary>
        /// Builds the engine argument as '=' + [1] + two spaces + [2]; for example, [1] "500" and
        /// [2] "Note" give "=500  Note". [4], if present, is passed as displayFields, and [3] must
        /// parse as an int.
        /// </summary>
        public string AddField(string smarc, string[] arr_options, out int lCount)
        {
            int iop = 0;
            string displayFields = "";
            string TagContentTxt = arr_options[1];
            string SpaceTxt = arr_options[2];
            iop = Convert.ToInt32(arr_options[3]);        // structured convenience call by Custom Action ...
            meedit60.meedit60 m = new meedit60.meedit60("");
            if (arr_options.Length > 4)                               // Better because sequential call without screen image with different flags ...
            {
                displayFields = arr_options[4];
            }
            int lp = 0;
            TagContentTxt = "=" + TagContentTxt + "  " + SpaceTxt;          // Add following space
            string resultSet = m.AddField(ref smarc, ref TagContentTxt, iop, displayFields, out lp, false);
            lCount = lp;
            return resultSet;
        }   // poor man's ILS, manifested call to useful dll

        /// <summary>
        /// [1] is the text to find, [2] the replacement and [3] the option. [4] and [5] may add a
        /// third-column text and a compare method; if reading them fails, for example because [5]
        /// is missing, the method stays at -1 while [4] may already have been taken.
        /// </summary>
        public string ReplaceAll(string smarc, string[] arr_options, out int lCount)
        {
            meedit60.meedit60 m = new meedit60.meedit60("");

            int TotalRecords = 0;
            string sColumn1Contains = arr_options[1];
            string sColumn2Replace = arr_options[2];
            string sColumn3Contains = string.Empty;
            int sColumn3CompareMethod = -1;
            if (arr_options.Length > 4)
            {
                try
                {
                    sColumn3Contains = arr_options[4];
                    sColumn3CompareMethod = Convert.ToInt32(arr_options[5]);
                }
                catch { }
            }

            string sRegExPattern = string.Empty;
            int lCompareMethod = sColumn3CompareMethod;
            int lOption = Convert.ToInt32(arr_options[3]);
            // The text in [4] is used as a pattern, after fixRegEx, only when the method is
            // regex. Otherwise an empty pattern is passed.
            if (sColumn3CompareMethod == (int)meedit60.meedit60.TextCompare.regex)
            {
                sRegExPattern = sColumn3Contains;
                sRegExPattern = m.fixRegEx(sRegExPattern);
                lCompareMethod = Convert.ToInt32(sColumn3CompareMethod);                                                                                     // for VB6 we use a double construction - in RegEx, method is obvious (different function calls)
            }
            // The regex pattern is empty unless the compare method was regex. lCount receives the
            // engine's TotalRecords.
            String resultSet = m.Replace_Special(ref smarc, ref sColumn1Contains, ref sColumn2Replace, lOption, ref sRegExPattern, lCompareMethod, out TotalRecords, false);
            lCount = TotalRecords;
            return resultSet;
        }   // lCount Total removed
    }
}
