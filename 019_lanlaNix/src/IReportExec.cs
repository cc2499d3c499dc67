/*
 * Declares the COM-visible dual interface of the report runner, with fixed dispatch IDs 101 to 108
 * for late-bound callers. It covers configuration and database setup, report execution, and
 * switches for messages and report formats.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlaNix
{
	[ComVisible(true)]
	[Guid("77ca8f8c-f23e-44a1-bedf-a642c8fcf9d4")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IReportExec
	{
		[DispId(101)]
 		bool openConfig(string bsConfigName, string bsUserName, string bsPassword);
		[DispId(102)]
		bool attachDatabase(object DbEnv);
		[DispId(103)]
		bool openDatabase();
		[DispId(104)]
		void closeDatabase();
		[DispId(105)]
		bool execute(string bsReportName, string bsPreCode, string bsOutputFileName);
		[DispId(106)]
		void enableMessages(bool bEnableMessages);
		[DispId(107)]
		void enableXbsFormat(bool bEnableXbs);
		[DispId(108)]
		void enableCrystalReports(bool bEnableXbs);
	}
}
