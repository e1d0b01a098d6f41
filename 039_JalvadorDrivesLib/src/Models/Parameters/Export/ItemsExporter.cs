using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// Hands each selected child of an item to the exporter registered for the child's type, and
    /// the item itself to the property exporters registered for its type.
    /// </summary>
    internal class ItemsExporter : IItemsExporter
    {
        protected readonly IDataExport _export;
        private readonly List<KeyValuePair<Type, IItemExporter>> _propertyExporters = new List<KeyValuePair<Type, IItemExporter>>();
        private readonly List<KeyValuePair<Type, IItemExporter>> _exporters = new List<KeyValuePair<Type, IItemExporter>>();

        internal ItemsExporter(IDataExport export)
        {
            _export = export;
        }

        public void RegisterPropertyExporter(Type type, IItemExporter exporter)
        {
            _propertyExporters.Add(new KeyValuePair<Type, IItemExporter>(type, exporter));
        }

        public void RegisterExporter(Type type, IItemExporter exporter)
        {
            _exporters.Add(new KeyValuePair<Type, IItemExporter>(type, exporter));
        }

        /// <summary>
        /// The exporter registered for the type itself wins over one registered for a base type.
        /// </summary>
        protected IItemExporter FindExporter(ItemExportModelBase item)
        {
            var type = item.GetType();
            var exporter = _exporters.FirstOrDefault(e => e.Key == type).Value;
            return exporter ?? _exporters.FirstOrDefault(e => e.Key.IsAssignableFrom(type)).Value;
        }

        protected void ExportProperties(ItemExportModelBase data, IDataExport export, ICommunicationsContext oc)
        {
            foreach (var propertyExporter in _propertyExporters.Where(e => e.Key.IsInstanceOfType(data)))
            {
                propertyExporter.Value.Export(data, export, oc);
            }
        }

        /// <summary>
        /// Only children not unselected are exported (a partly selected group still is).
        /// </summary>
        protected static IEnumerable<ItemExportModelBase> SelectedChildren(ItemExportModelBase data)
        {
            return data.Children.OfType<ItemExportModelBase>().Where(child => child.IsSelected != false);
        }

        public virtual void Export(ItemExportModelBase data, IDataExport export, ICommunicationsContext oc)
        {
            export = export ?? _export;

            ExportProperties(data, export, oc);
            foreach (var child in SelectedChildren(data))
            {
                var exporter = FindExporter(child);
                if (exporter != null)
                {
                    exporter.Export(child, export, oc);
                }
            }
        }

        public string GetExportedData()
        {
            return _export.GetExportedData();
        }
    }
}
