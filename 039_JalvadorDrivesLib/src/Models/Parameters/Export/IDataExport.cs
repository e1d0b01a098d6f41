/*
 * Export contracts. IDataExport creates a nested exporter per key and gathers values and comments.
 * Item exporters write a model through a communications context and are registered by type.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Export
{
	public enum ExportTypes
	{
		File = 0,
		StartupProgram = 1,
	}

	public interface IDataExport : System.IDisposable
	{
		IDataExport CreateExporter(string key);
		string GetExportedData();
		void AddValue(string key, string value);
        void AddComment(string comment);
	}

	internal interface IItemExporter
	{
		void Export(ItemExportModelBase data, IDataExport export,  CommunicationsLibrary.ICommunicationsContext oc);
		string GetExportedData();
	}

	internal interface IItemsExporter : IItemExporter
	{
		void RegisterPropertyExporter(System.Type type, IItemExporter exporter);
		void RegisterExporter(System.Type type, IItemExporter exporter);
	}
}
