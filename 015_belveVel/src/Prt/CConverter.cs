using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using belveVel.Interfaces;

namespace belveVel.Prt
{
    /// <summary>
    /// Converts a print spool file (.spl/.prt), the print-command stream the lanlaNix report modules
    /// write, into a PDF or XPS document (by the target's extension, through belveVelEnv.CreateDocument).
    /// One command a line, the arguments after the first blank, separated by ';'. Positions and
    /// sizes are cm from the top left corner of the page, with a decimal comma or point:
    ///   INITPAGESIZE            A4 portrait, offsets 0
    ///   QUERFORMAT              landscape for the pages that follow
    ///   STARTJOB title          title and "@saPS2PDF-xValue@" options (d: description); names the target
    ///   TARGETNAME name         the target's name without extension
    ///   DEVICE alias            printer alias of the page; the first one is Device and DeviceMap
    ///   XOFFSET x / YOFFSET y   added to every position that follows
    ///   STARTPAGE / ENDPAGE     opens / closes a page
    ///   LTEXT x;y;w;size;angle;font;text   text left aligned in the field x..x+w, its foot at y;
    ///   RTEXT / CTEXT ...       right aligned / centred; size in pt; font "Name" or "Name,BIUS"
    ///                           (bold, italic, underline, strikeout); the text may hold ';'
    ///   RGBFILL x;y;w;h;color   filled rectangle, color a Windows COLORREF (0x00BBGGRR)
    ///   BITMAP x1;y1;x2;y2;file image scaled into the box between the two corners
    ///   ENDJOB                  ends the job
    ///   TRANSPARENT, CALCBORDER have no effect on a document; any other line is skipped.
    /// The file is read as UTF-8. The angle of a text is not drawn (the page API has no rotation).
    /// </summary>
    public sealed class CConverter : IbelveVel_Converter
    {
        public string Device { get; set; } = "";
        public string DeviceMap { get; set; } = "";
        public string SourceFolder { get; set; } = "";
        public string TargetName { get; set; } = "";
        public List<string> TargetFolders { get; } = new List<string>();

        /// <summary>
        /// Converts bsSourceFileName into bsTargetFileName (.pdf or .xps). bMarker draws the fold
        /// marks on every page.
        /// </summary>
        public bool ConvertPrtFile(string bsTargetFileName, string bsSourceFileName, bool bMarker)
        {
            if (!File.Exists(bsSourceFileName))
            {
                return false;
            }
            SourceFolder = Path.GetDirectoryName(Path.GetFullPath(bsSourceFileName));
            TargetName = Path.GetFileNameWithoutExtension(bsSourceFileName);
            bool bTargetNameSet = false;

            IbelveVel_Document doc = new belveVelEnv().CreateDocument(bsTargetFileName);
            if (doc == null)
            {
                return false;
            }
            doc.SetMetricsToCm(true);
            IbelveVel_DocumentPage page = null;
            bool bLandscape = false;
            double xOffset = 0, yOffset = 0;
            int nPages = 0;

            foreach (string line in File.ReadAllLines(bsSourceFileName, Encoding.UTF8))
            {
                string bsLine = line.Trim();
                int nBlank = bsLine.IndexOf(' ');
                string bsCommand = (nBlank < 0 ? bsLine : bsLine.Substring(0, nBlank)).ToUpperInvariant();
                string bsArgs = nBlank < 0 ? "" : bsLine.Substring(nBlank + 1).Trim();
                string[] args = bsArgs.Split(';');

                switch (bsCommand)
                {
                    case "INITPAGESIZE":
                        bLandscape = false;
                        xOffset = yOffset = 0;
                        break;
                    case "QUERFORMAT":
                        bLandscape = true;
                        break;
                    case "STARTJOB":
                        if (!bTargetNameSet)
                        {
                            string bsTitle = JobTitle(bsArgs);
                            if (bsTitle != "")
                            {
                                TargetName = bsTitle;
                            }
                        }
                        break;
                    case "TARGETNAME":
                        TargetName = CleanFileName(bsArgs);
                        bTargetNameSet = true;
                        break;
                    case "DEVICE":
                        if (Device == "")
                        {
                            Device = DeviceMap = bsArgs;
                        }
                        break;
                    case "XOFFSET":
                        xOffset = Global.StringToDouble(bsArgs);
                        break;
                    case "YOFFSET":
                        yOffset = Global.StringToDouble(bsArgs);
                        break;
                    case "STARTPAGE":
                        if (page != null)
                        {
                            page.CommitAndClose();
                        }
                        doc.SetFormat(belveVel_PageSize.A4, bLandscape);
                        page = doc.NewPage(bMarker);
                        nPages++;
                        break;
                    case "ENDPAGE":
                        if (page != null)
                        {
                            page.CommitAndClose();
                        }
                        page = null;
                        break;
                    case "LTEXT":
                    case "RTEXT":
                    case "CTEXT":
                        if (page != null && args.Length >= 7)
                        {
                            string[] font = args[5].Split(',');
                            belveVel_FontStyle style = 0;
                            string bsStyle = font.Length > 1 ? font[1].ToUpperInvariant() : "";
                            if (bsStyle.Contains("B")) style |= belveVel_FontStyle.Bold;
                            if (bsStyle.Contains("I")) style |= belveVel_FontStyle.Italic;
                            if (bsStyle.Contains("U")) style |= belveVel_FontStyle.UnderLine;
                            if (bsStyle.Contains("S")) style |= belveVel_FontStyle.OverLine;
                            double dSize = Global.StringToDouble(args[3]);
                            page.SelectFont(font[0].Trim() == "" ? "Arial" : font[0].Trim(), dSize > 0 ? dSize : 10, style);
                            belveVel_TextAlign align = bsCommand == "RTEXT" ? belveVel_TextAlign.Right :
                                (bsCommand == "CTEXT" ? belveVel_TextAlign.Center : belveVel_TextAlign.Left);
                            // The text is the rest of the line, ';' included.
                            string bsText = string.Join(";", args, 6, args.Length - 6);
                            page.DrawText(bsText, Global.StringToDouble(args[0]) + xOffset, Global.StringToDouble(args[1]) + yOffset,
                                Global.StringToDouble(args[2]), align, belveVel_TextClip.Removing);
                        }
                        break;
                    case "RGBFILL":
                        if (page != null && args.Length >= 5)
                        {
                            double x = Global.StringToDouble(args[0]) + xOffset;
                            double y = Global.StringToDouble(args[1]) + yOffset;
                            int bgr = (int)Global.StringToDouble(args[4]);
                            int rgb = ((bgr & 0xff) << 16) | (bgr & 0xff00) | ((bgr >> 16) & 0xff);
                            page.FillRect(x, y, x + Global.StringToDouble(args[2]), y + Global.StringToDouble(args[3]), rgb);
                        }
                        break;
                    case "BITMAP":
                        if (page != null && args.Length >= 5)
                        {
                            string bsImage = string.Join(";", args, 4, args.Length - 4).Trim();
                            if (!Path.IsPathRooted(bsImage) && !File.Exists(bsImage))
                            {
                                bsImage = Path.Combine(SourceFolder, bsImage);
                            }
                            page.DrawImage(bsImage, Global.StringToDouble(args[0]) + xOffset, Global.StringToDouble(args[1]) + yOffset,
                                Global.StringToDouble(args[2]) + xOffset, Global.StringToDouble(args[3]) + yOffset, 0);
                        }
                        break;
                    default:
                        // ENDJOB, TRANSPARENT, CALCBORDER, empty and unknown lines
                        break;
                }
            }
            if (page != null)
            {
                page.CommitAndClose();
            }
            doc.CommitAndClose();
            return nPages > 0 && File.Exists(bsTargetFileName);
        }

        /// <summary>
        /// The title without its "@saPS2PDF-xValue@" options; without a title, the description (d).
        /// </summary>
        static string JobTitle(string bsArgs)
        {
            const string bsOption = "@saPS2PDF-(.)([^@]*)@";
            string bsTitle = Regex.Replace(bsArgs, bsOption, "").Trim();
            foreach (Match m in Regex.Matches(bsArgs, bsOption))
            {
                if (bsTitle == "" && m.Groups[1].Value == "d")
                {
                    bsTitle = m.Groups[2].Value;
                }
            }
            return CleanFileName(bsTitle);
        }

        static string CleanFileName(string bsName)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                bsName = bsName.Replace(c, '_');
            }
            return bsName.Replace('\\', '_').Replace(':', '_').Trim();
        }
    }
}
