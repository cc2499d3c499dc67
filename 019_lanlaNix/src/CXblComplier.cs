/*
 * Drives the two steps that turn an xbs script into a class library. Compile_XbsToCs runs
 * CXblConverter on the file and writes its C# source to disk, plus the resource text when
 * UseResources is set. Compile_XbsToDll then compiles that source with the CodeDOM C# provider.
 * Output paths left empty are derived in a chain by the CheckFileName methods: the .cs from the
 * xbs name, the .res from the .cs and the .dll from the .res, all in the temp folder when
 * UseTempPath is set. Failures return false and leave their text in ErrorMessages.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

namespace lanlaNix
{
	public class CXblComplier
	{
		public string FileName_xbs { get; set; }
		public string FileName_cs { get; set; }
		public string FileName_res { get; set; }
		public string FileName_dll { get; set; }
		public bool UseResources { get; set; }
		public bool UseTempPath { get; set; }
		public string ErrorMessages { get; set; }

		public bool Compile_XbsToCs()
		{
			if (string.IsNullOrEmpty(FileName_xbs) || !File.Exists(FileName_xbs)) {
				ErrorMessages = "Die Xbs-Datei wurd nicht angegeben oder existiert nicht.\r\n";
				return false;
			}

			var oConverter = new CXblConverter();
			oConverter.UseResources = UseResources;
			if (!oConverter.Convert(FileName_xbs)) {
				ErrorMessages = oConverter.ErrorMessages;
				return false;
			}

			// Must run before the write so that an unset FileName_cs is derived from FileName_xbs.
			CheckFileName_cs();
			try {
				File.WriteAllText(FileName_cs, oConverter.CsCode, Encoding.UTF8);
			}
			catch (Exception exc) {
				ErrorMessages = FileName_cs + "\r\n" + exc.Message;
				return false;
			}

			if (UseResources) {
				CheckFileName_res();
				try {
					File.WriteAllText(FileName_res, oConverter.ResCode, Encoding.UTF8);
				}
				catch (Exception exc) {
					ErrorMessages = FileName_res + "\r\n" + exc.Message;
					return false;
				}
			}

			return true;
		}

		public bool Compile_XbsToDll()
		{
			if (!Compile_XbsToCs()) {
				return false;
			}

			CheckFileName_dll();
			var oCompilerParameters = new CompilerParameters();
			oCompilerParameters.GenerateExecutable = false;
			oCompilerParameters.OutputAssembly = FileName_dll;
			oCompilerParameters.IncludeDebugInformation = false;
			// The generated module implements types from lanlaNix.Interfaces, so that assembly is
			// referenced from the folder of the running assembly, with System.dll as the only
			// other reference.
			var assemblyLocation = Assembly.GetExecutingAssembly().Location;
			var craftsInterfacesLocation = Path.Combine(Path.GetDirectoryName(assemblyLocation), "lanlaNix.Interfaces.dll");
			oCompilerParameters.ReferencedAssemblies.Add("System.dll");
			oCompilerParameters.ReferencedAssemblies.Add(craftsInterfacesLocation);
			oCompilerParameters.GenerateInMemory = false;
			oCompilerParameters.WarningLevel = 3;
			oCompilerParameters.TreatWarningsAsErrors = false;
			oCompilerParameters.CompilerOptions = "/optimize";
			// Temporary compiler files go to the system temp folder and are not kept.
			oCompilerParameters.TempFiles = new TempFileCollection(Path.GetTempPath(), false);
			var oCompilerResult = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromFile(oCompilerParameters, FileName_cs);
			// The compiler's collection holds warnings as well as errors, and all of them are
			// copied into ErrorMessages.
			if (oCompilerResult.Errors.Count > 0) {
				ErrorMessages = FileName_cs + "\r\n" + FileName_dll + "\r\n";
				foreach (var oError in oCompilerResult.Errors) {
					ErrorMessages += oError.ToString() + "\r\n";
				}
			}

			// The result depends on whether the dll file exists afterwards, not on the number of
			// reported errors.
			return File.Exists(FileName_dll);
		}

		/// <summary>
		/// Runs the same compilation as Compile_XbsToDll but starts from FileName_cs without
		/// running the converter. If FileName_cs is empty, the chain in CheckFileName_dll derives
		/// it from FileName_xbs.
		/// </summary>
		public bool Compile_CsToDll()
		{
			CheckFileName_dll();
			var oCompilerParameters = new CompilerParameters();
			oCompilerParameters.GenerateExecutable = false;
			oCompilerParameters.OutputAssembly = FileName_dll;
			oCompilerParameters.IncludeDebugInformation = false;
			var assemblyLocation = Assembly.GetExecutingAssembly().Location;
			var craftsInterfacesLocation = Path.Combine(Path.GetDirectoryName(assemblyLocation), "lanlaNix.Interfaces.dll");
			oCompilerParameters.ReferencedAssemblies.Add("System.dll");
			oCompilerParameters.ReferencedAssemblies.Add(craftsInterfacesLocation);
			oCompilerParameters.GenerateInMemory = false;
			oCompilerParameters.WarningLevel = 3;
			oCompilerParameters.TreatWarningsAsErrors = false;
			oCompilerParameters.CompilerOptions = "/optimize";
			oCompilerParameters.TempFiles = new TempFileCollection(Path.GetTempPath(), false);
			var oCompilerResult = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromFile(oCompilerParameters, FileName_cs);
			if (oCompilerResult.Errors.Count > 0) {
				ErrorMessages = FileName_cs + "\r\n" + FileName_dll + "\r\n";
				foreach (var oError in oCompilerResult.Errors) {
					ErrorMessages += oError.ToString() + "\r\n";
				}
			}

			return File.Exists(FileName_dll);
		}

		public string CheckFileName_cs()
		{
			if (string.IsNullOrEmpty(FileName_cs)) {
				var bsFilePath = UseTempPath ? Path.GetTempPath() : Path.GetDirectoryName(FileName_xbs);
				FileName_cs = Path.Combine(bsFilePath, Path.GetFileNameWithoutExtension(FileName_xbs) + ".cs");
			}
			return FileName_cs;
		}

		/// <summary>
		/// Each derived name keeps the base file name. With FileName_xbs reports\Report.xbs and
		/// UseTempPath off, the chain gives reports\Report.cs, reports\Report.res and
		/// reports\Report.dll.
		/// </summary>
		public string CheckFileName_res()
		{
			CheckFileName_cs();
			if (string.IsNullOrEmpty(FileName_res)) {
				var bsFilePath = UseTempPath ? Path.GetTempPath() : Path.GetDirectoryName(FileName_cs);
				FileName_res = Path.Combine(bsFilePath, Path.GetFileNameWithoutExtension(FileName_cs) + ".res");
			}
			return FileName_res;
		}

		public string CheckFileName_dll()
		{
			CheckFileName_res();
			if (string.IsNullOrEmpty(FileName_dll)) {
				var bsFilePath = UseTempPath ? Path.GetTempPath() : Path.GetDirectoryName(FileName_res);
				FileName_dll = Path.Combine(bsFilePath, Path.GetFileNameWithoutExtension(FileName_res) + ".dll");
			}
			return FileName_dll;
		}
	}
}
