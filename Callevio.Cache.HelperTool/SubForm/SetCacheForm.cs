using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Callevio.Cache.HelperTool.SubForm
{
    /// <summary>
    /// The add dialog for an existing entry: the key and each property come pre-filled, the text
    /// of the grid's cells converted to the property's type. Entries with no such property, such
    /// as "_key", are passed over.
    /// </summary>
    public class SetCacheForm : AddCacheForm
    {
        public SetCacheForm(string key, Type type, Dictionary<string, string> data)
            : base(type)
        {
            this.Text = "SetCache";
            tstbKey.Text = key;

            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(CacheObject))
            {
                string text;

                if (data.TryGetValue(property.Name, out text))
                {
                    property.SetValue(CacheObject, property.Converter.ConvertFromString(text));
                }
            }

            pgCache.Refresh();
        }
    }
}
