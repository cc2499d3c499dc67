/*
 * COM-visible factory that picks an IXslTransformer implementation by XSLT version string. "1.0"
 * gets the in-process XslTransformer_1_0. "2.0" loads a separate assembly from a "Saxon-HE" folder
 * under the module path and instantiates its transformer by type name.
 */
using alvoBex.Intern;
using braveNoHtml.Interfaces.Xsl;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace alvoBex.Xsl
{
    /**
     * Factory Klasse zum Erzeugen eines XSL-Transformer Objekts passend zur XSLT Version
     */
    [ComVisible(true)]
    [Guid("ea60b98c-4191-4321-a0bc-65d59f3d8b0d")]
    [ClassInterface(ClassInterfaceType.None)]
    public class XslTransformerFactory : IXslTransformerFactory
    {
        /// <summary>
        /// Matches the version text exactly; any other value, including null or "1", returns null.
        /// </summary>
        public IXslTransformer CreateTransformer(string bsVersion)
        {
            switch (bsVersion)
            {
                case "1.0":
                    return new XslTransformer_1_0();
                case "2.0":
                    return CreateTransformer_2_0();
            }
            return null;
        }
        /// <summary>
        /// Returns null rather than throwing when the assembly cannot be loaded or the type cannot
        /// be created or cast to IXslTransformer. The path is built by appending the combined
        /// folder and file name directly to the module path.
        /// </summary>
        public IXslTransformer CreateTransformer_2_0()
        {
            string bsAssemblyPath = Tools.GetModulePath() + Path.Combine("Saxon-HE", "braveNoHtml.Transform.dll");
            try
            {
                Assembly.LoadFrom(bsAssemblyPath);
            }
            catch
            {
                return null;
            }
            try
            {
                return (IXslTransformer)Activator.CreateInstanceFrom(
                    bsAssemblyPath,
                    @"braveNoHtml.Transform.XslTransformer_2_0"
                ).Unwrap();
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Has the shape of the TypeFilter delegate used by Type.FindInterfaces; returns true when
        /// the type's string form equals the criteria's.
        /// </summary>
        private static bool MyInterfaceFilter(Type typeObj, Object criteriaObj)
        {
            if (typeObj.ToString() == criteriaObj.ToString())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
