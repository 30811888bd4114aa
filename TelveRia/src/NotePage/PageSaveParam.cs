/*
 * Plain holder for one page save: book id, page list index, page info, a close flag starting at 0,
 * and a title.
 */
using static LeNoteApi.BookClass;

namespace TelveRia.NotePage
{
    /// <summary>
    /// 保存传递参数。其中一个用到的字段有notebookid,pagelistindex,pageInfo,isclose三个字段，其它的参数不要使用
    /// </summary>
    public class PageSaveParam
    {
        public long notebookid;
        public int pagelistindex;
        public PageInfo pageInfo;
        public int isclose = 0;
        public string BookTitle;
    }
}
