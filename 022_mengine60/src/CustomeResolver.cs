/*
 * Resolves XML entity URIs. For a local file URI whose path is missing on disk, it decodes
 * percent-encoded characters and opens the decoded path if that file exists. Every other case is
 * left to the base XmlUrlResolver.
 */
using System;
using System.IO;
using System.Xml;

namespace mengine60
{
    internal class CustomeResolver : XmlUrlResolver
    {
        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {

            if (absoluteUri.IsFile)
            {
                string absolutePath = absoluteUri.LocalPath;
                if (!File.Exists(absolutePath))
                {
                    // Second attempt: percent-encoded sequences are decoded, so %20 becomes a
                    // space, before the file is checked again.
                    absolutePath = Uri.UnescapeDataString(absolutePath);
                    if (!File.Exists(absolutePath))
                    {
                        return (Stream)base.GetEntity(absoluteUri, role, ofObjectToReturn);
                    }
                    // The stream is opened read-only with FileShare.Read so other readers are not
                    // blocked, and the caller must dispose it.
                    return  new FileStream(absolutePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                else
                {
                    return (Stream)base.GetEntity(absoluteUri, role, ofObjectToReturn);
                }
            }
            else
            {
                return (Stream)base.GetEntity(absoluteUri, role, ofObjectToReturn);
            }
        }
    }
}
