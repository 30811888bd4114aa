/*
 * Serializable notebook settings saved as each book's info file; id also names the book's folder.
 */
using System;

namespace LeNoteApi
{
    [Serializable]
    public class BookConfig
    {
        public int coverid;
        public long id;
        public int pagenum;
        public string title;
        public int pagebkid;
        public int colorid;
        public int isdesk;
        public int booklx;
        public long editpageid;
    }
}
