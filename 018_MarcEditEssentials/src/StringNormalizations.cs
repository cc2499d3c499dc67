/*
 * Unicode-normalizes strings, byte buffers and whole files, but only when the given encoding is
 * UTF-8 and the static bForceNormalization flag is set; otherwise the input is returned or copied
 * unchanged. All settings live in public static fields shared by every caller. The three-argument
 * string overload writes bForceNormalization and UseNormalization, and the other entry points only
 * read them, so it must run first. SmartNormalize does the actual work and falls back to the
 * unnormalized text on any failure. NormalizeFile streams a file through the two-argument string
 * overload in blocks of 5000 lines.
 */
using System;
using System.Text;
using System.Globalization;

namespace MarcEdit.Essentials
{
    public static class StringNormalizations
    {
        public static bool IsMARC21Format = false;
        public static bool g880SpecialRules = false;
        public static bool bForceNormalization = false;
        public static System.Text.NormalizationForm UseNormalization = System.Text.NormalizationForm.FormD;

        /// <summary>
        /// Runs Initialize once before the class is first used, so code-page encodings are
        /// registered before any member runs.
        /// </summary>
        static StringNormalizations()
        {
            Initialize();
        }

        public static void Initialize()
        {
            // Registers the code-page provider so that Encoding.GetEncoding can return legacy code
            // pages beyond the default set on .NET Core.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Uses a culture-sensitive IndexOf over the whole text, so "=880" anywhere counts, not
        /// only at a line start; a null s throws.
        /// </summary>
        public static bool DoStupid880(string s)
        {
            if (s.IndexOf("=880") > -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the IndexOf overload by which optional arguments stay -1: start -1 searches the
        /// whole string and ignores length; a start with length -1 searches to the end; both set
        /// searches length chars from start.
        /// </summary>
        public static int IndexOfOrdinal(string s, string needle, int start = -1, int length = -1, StringComparison c = StringComparison.Ordinal)
        {
            if (start == -1)
            {
                return s.IndexOf(needle, c);
            }
            else
            {
                if (length == -1)
                {
                    return s.IndexOf(needle, start, c);
                }
                else
                {
                    return s.IndexOf(needle, start, length, c);
                }
            }
        }

    public static string SmartNormalize(string s, System.Text.NormalizationForm normalizationForm)
    {
      

      System.Text.StringBuilder sResult = new System.Text.StringBuilder(15000);

      // The line-by-line path runs only when all three conditions hold; otherwise the whole string
      // is normalized at once.
      if (IsMARC21Format && g880SpecialRules && DoStupid880(s))
      {


        string newLine = "";
        // newLine stays empty when s holds no Environment.NewLine, so single-line input gets no
        // terminator appended.
        if (s.IndexOf(System.Environment.NewLine) > -1) newLine = System.Environment.NewLine;

        string[] srcSplit = new string[] { System.Environment.NewLine };

        var ar = s.Split(srcSplit, StringSplitOptions.None);

        int max = ar.Length;

        // A trailing newline makes Split yield a final empty element, which is dropped. On
        // Windows, "a\r\nb\r\n" splits into ["a","b",""], max becomes 2, and the output is
        // "a\r\nb\r\n". Input without a trailing newline still gains one: "a\r\nb" becomes
        // "a\r\nb\r\n".
        if (s.EndsWith(System.Environment.NewLine)) max -= 1;

        for (int i = 0; i < max; i++)
        {
          string v = ar[i];
          // Lines that start with "=880" are copied without normalizing.
          if (v.StartsWith("=880"))
          {
            sResult.Append(v + newLine);
          }
          else
          {
            if (v.ToString(CultureInfo.InvariantCulture).IsNormalized(normalizationForm))
            {
              sResult.Append(v + newLine);
            }
            else
            {

              try
              {
                sResult.Append(v.ToString(CultureInfo.InvariantCulture).Normalize(normalizationForm) + newLine);
              }
              catch
              {
                // A failure on one line keeps that line as it was; the other lines are still
                // normalized.
                sResult.Append(v + newLine);
              }
            }


          }
        }
        return sResult.ToString();

      }
      else {

        // Already-normalized input is returned as the same instance, with no new string.
        if (s.ToString(CultureInfo.InvariantCulture).IsNormalized(normalizationForm))
        {
          return s;
        }

        try
        {
          return s.ToString(CultureInfo.InvariantCulture).Normalize(normalizationForm);
        }
        catch
        {
          return s;
        }
      }

    
    }




    //Function that wraps normalization - sets the normalization options and normalizes the string.
    public static string WrapNormalization(string s, bool pbForceNormalization = false,
                                        System.Text.Encoding pEncoding = null,
                                        System.Text.NormalizationForm pUseNormalization = System.Text.NormalizationForm.FormD)
    {

      // These static writes persist for later calls of the other overloads and NormalizeFile, and
      // are seen by every thread.
      bForceNormalization = pbForceNormalization;
      UseNormalization = pUseNormalization;

      return WrapNormalization(s, pEncoding);
    }


    public static string WrapNormalization(string s, System.Text.Encoding pEncoding)
    {
      string sResult = "";

      // Encodings are matched by code page. A null encoding, any other code page, or the flag
      // being off returns s unchanged.
      if (pEncoding != null)
      {
        if (pEncoding.CodePage == Encoding.UTF8.CodePage)
        {
          if (bForceNormalization)
          {
            //If the forceNormilization is used, we're going to try and do it - but also, not going to try to out-guess which chars
            //to use and not to use.
            try
            {

              sResult = SmartNormalize(s, UseNormalization);

            }
            catch
            {
              sResult = s;
            }

          } else {

            return s;
          }
        }
        else {

          return s;
        }

      }
      else {
        return s;
      }


      return sResult;
    }

    /// <summary>
    /// Decodes only the first lret bytes. On success it returns new bytes, whose length can differ
    /// from lret. On failure or skip it returns b itself, including any bytes past lret.
    /// </summary>
    public static byte[] WrapNormalization(byte[] b, Encoding pEncoding, int lret)
    {
      string sResult = "";
      byte[] result;


      if (pEncoding != null)
      {
        if (pEncoding.CodePage == Encoding.UTF8.CodePage)
        {
          if (bForceNormalization)
          {
            //If the forceNormilization is used, we're going to try and do it - but also, not going to try to out-guess which chars
            //to use and not to use.

            try
            {
              sResult = Encoding.UTF8.GetString(b, 0, lret);
              result = Encoding.UTF8.GetBytes(SmartNormalize(sResult, UseNormalization));
            }
            catch
            {
              result = b;
            }

          }
          else {

            return b;
          }
        }
        else {

          return b;
        }

      }
      else {
        return b;
      }


      return result;
    }

    /// <summary>
    /// Uses the same gating as WrapNormalization; when it is skipped, the file is copied byte for
    /// byte, overwriting sdest.
    /// </summary>
    public static void NormalizeFile(string spath, string sdest, Encoding pEncoding)
    {
      if (pEncoding != null)
      {
        if (pEncoding.CodePage == Encoding.UTF8.CodePage)
        {
          if (bForceNormalization)
          {

            // FileShare.None keeps other handles from opening the source file while it is being
            // read.
            System.IO.FileStream o = new System.IO.FileStream(spath,
              System.IO.FileMode.Open, System.IO.FileAccess.Read,
              System.IO.FileShare.None, (1024 * 4), System.IO.FileOptions.SequentialScan);

            System.IO.StreamReader sr = new System.IO.StreamReader(o, pEncoding, false);
            System.IO.StreamWriter srw = new System.IO.StreamWriter(sdest, false, pEncoding);

            int max = 5000;
            int i = 0;

            StringBuilder sb = new StringBuilder(15000);

            while (sr.Peek() > -1)
            {
              // AppendLine adds Environment.NewLine, so the original line endings are replaced and
              // the last line gains one if it had none.
              sb.AppendLine(sr.ReadLine());
              i += 1;
              if (i >= max)
              {
                srw.Write(WrapNormalization(sb.ToString(), pEncoding));
                i = 0;
                sb.Clear();
              }
            }

            // Writes the final partial block of fewer than 5000 lines.
            if (sb.Length > 0)
              srw.Write(WrapNormalization(sb.ToString(), pEncoding));

            sr.Close();
            o.Close();
            srw.Close();
          }
          else {
            System.IO.File.Copy(spath, sdest, true);
          }
        }
        else {
          System.IO.File.Copy(spath, sdest, true);
        }
      }
      else {
        System.IO.File.Copy(spath, sdest, true);
      }
    }

    /// <summary>
    /// Null and empty strings both yield the literal "null", so the two cases can't be told apart
    /// afterwards.
    /// </summary>
    public static string ToSafeString(this string s)
    {
      if (string.IsNullOrEmpty(s))
      {
        return "null";
      }

      return s.ToString();

    }
    
  }

}
