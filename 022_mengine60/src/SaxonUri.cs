/*
 * Wraps an existing Uri in a sealed Uri subclass that keeps its absolute or relative kind and
 * prints its stored text where possible. Both static helpers run before the base constructor, so a
 * null argument throws ArgumentNullException there.
 */
using System;

namespace mengine60
{
    public sealed class SaxonUri : System.Uri
    {
        public SaxonUri(Uri wrappedUri) : base(GetUriString(wrappedUri,false), GetUriKind(wrappedUri))
        {
        }

        private static string GetUriString(Uri wrappedUri, bool localuri = false)
        {
            if (wrappedUri == (Uri)null)
            {
                throw new ArgumentNullException("wrappedUri", "wrappedUri is null.");
            }

            if (wrappedUri.IsAbsoluteUri)
            {
                // Absolute inputs are rebuilt from AbsoluteUri, the escaped canonical form, not
                // from their original text.
                return wrappedUri.AbsoluteUri;
            }

            // Relative URIs have no AbsoluteUri, so the original text is used as given.
            return wrappedUri.OriginalString;
        }

        private static UriKind GetUriKind(Uri wrappedUri)
        {
            if (wrappedUri == (Uri)null)
            {
                throw new ArgumentNullException("wrappedUri", "wrappedUri is null.");
            }

            if (wrappedUri.IsAbsoluteUri)
            {
                return System.UriKind.Absolute;
            }

            return System.UriKind.Relative;
        }

        public override string ToString()
        {
            // Well-formed stored text is returned unchanged; otherwise absolute URIs fall back to
            // the escaped form and relative ones to Uri.ToString.
            if (base.IsWellFormedOriginalString())
            {
                return base.OriginalString;
            }
            else if (base.IsAbsoluteUri)
            {
                return base.AbsoluteUri;
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
