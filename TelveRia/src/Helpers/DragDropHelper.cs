/*
 * Turns drag data into a list: the first format whose object is a list is returned as is, a single
 * Book or PageListItem is wrapped in a one-item list, and null means nothing usable.
 */
using System.Collections;
using System.Windows;
using TelveRia.MyUserControl;

namespace TelveRia.Helpers
{
    /// <summary>
    /// 取出拖动数据中的笔记本（Book）或页面（PageListItem）列表
    /// </summary>
    public static class DragDropHelper
    {
        public static IList GetData(IDataObject data)
        {
            if (data == null)
            {
                return null;
            }
            foreach (string format in data.GetFormats())
            {
                object value = data.GetData(format);
                if (value is IList list)
                {
                    return list;
                }
                if (value is Book || value is PageListItem)
                {
                    return new ArrayList { value };
                }
            }
            return null;
        }
    }
}
