/*
 * Persists a notebook shelf as nested folders of binary files. BaseN gives each level a folder
 * with infox.bin, written through the virtual saveinfo, and data.bin, a serialized List<long> of
 * child ids: the shelf lists book ids, each book lists page ids, and a page keeps its PageInfo in
 * infox.bin. Book folders sit under the shelf folder and page folders under its imgs subfolder,
 * each named by its id in at least eight digits. Mutating methods end in editdata, which rewrites
 * both files, and every deserialization here goes through BookDataBinder.
 */
#nullable disable
using LeNoteApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace LeNoteApi
{
    //只允许书架数据中出现的类型被反序列化
    internal sealed class BookDataBinder : SerializationBinder
    {
        static readonly HashSet<Type> s_allowed = new HashSet<Type>
        {
            typeof(int),
            typeof(long),
            typeof(List<long>),
            typeof(BookConfig),
            typeof(BookClass.PageInfo),
            typeof(BookClass.PageImgInfo),
            typeof(BookClass.PageRecInfo),
            typeof(BookClass.PageState),
            typeof(List<BookClass.PageImgInfo>),
            typeof(List<BookClass.PageRecInfo>)
        };

        /// <summary>
        /// Resolves the name with its assembly without throwing; an unresolvable name or a type
        /// outside the set throws SerializationException, which makes Deserialize fail and the
        /// callers' catch blocks take over. Arrays pass when their element type is allowed, which
        /// covers the T[] backing field that List&lt;T&gt; serializes.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type != null && (s_allowed.Contains(type) || (type.IsArray && s_allowed.Contains(type.GetElementType()))))
            {
                return type;
            }
            throw new SerializationException("Unexpected type in book data: " + typeName);
        }
    }

    public class BaseN
    {
        public static bool s_idx = false;
        bool m_idx = false;
        public string m_address;
        //是否发生修改
        public bool m_isedit = false;

        public List<long> m_list = new List<long>();

        /// <summary>
        /// Creates the folder on demand so a later Save can write into it; nothing is read here.
        /// </summary>
        public void setpath(string address)
        {
            m_address = address;
            DirectoryInfo dir = new DirectoryInfo(address);
            if (!dir.Exists)
            {
                dir.Create();
            }
        }
        public string GetInfoPathx_i(int i)
        {
            return Path.Combine(m_address, "infox_" + i + ".bin");
        }
        public string GetInfoPathx() { return Path.Combine(m_address, "infox.bin"); }
        public string GetInfoPathx0() { return Path.Combine(m_address, "infox_0.bin"); }
        public string GetInfoPathx1() { return Path.Combine(m_address, "infox_1.bin"); }

        public string GetDataPath() { return Path.Combine(m_address, "data.bin"); }
        public string GetDataPath0() { return Path.Combine(m_address, "data_0.bin"); }
        public string GetDataPath1() { return Path.Combine(m_address, "data_1.bin"); }

        /// <summary>
        /// Flags the object edited and writes it to disk at once, so every list edit costs a full
        /// rewrite of infox.bin and data.bin.
        /// </summary>
        public void editdata()
        {
            m_isedit = true;
            this.Save();
        }

        public void MoveSubs(long[] ids)
        {
            // The first id is skipped because callers pass the owning book id at ids[0]; the
            // remaining ids become the whole new list.
            m_list.Clear();
            int i = 0;
            foreach (var id in ids)
            {
                if (i > 0)
                {
                    m_list.Add(id);
                }
                i++;
            }
            this.editdata();
        }

        public List<long> GetList()
        {
            return m_list;
        }

        public void AddSub(long nSubID)
        {
            // Ids below 100000 try to keep numeric order: when the list holds more entries than
            // the id's value, the id goes right after the entry equal to id - 1, otherwise it is
            // appended. E.g. [1, 2, 3, 5, 6] with 4: count 5 > 4, 3 is found, giving [1, 2, 3, 4,
            // 5, 6]. Timestamp ids from GetNewID are far above 100000 and are always appended.
            if (nSubID < 100000)
            {
                if (m_list.Count > 0 && m_list.Count > nSubID)
                {
                    bool inserted = false;
                    for (int i = 0; i < m_list.Count; i++)
                    {
                        if (m_list[i] == nSubID - 1)
                        {
                            inserted = true;
                            m_list.Insert(i + 1, nSubID);
                            break;
                        }
                    }
                    if (inserted == false)
                    {
                        m_list.Add(nSubID);
                    }
                }
                else
                {
                    m_list.Add(nSubID);
                }
            }
            else
            {
                m_list.Add(nSubID);
            }

            this.editdata();
        }

        public bool DelSub(long nSubID)
        {
            // Removes only the first occurrence and saves only when something was removed; the
            // result says whether it was.
            int i = FindSub(nSubID);
            if (i >= 0)
            {
                m_list.RemoveAt(i);
                this.editdata();
                return true;
            }
            return false;
        }

        public int FindSub(long nSubID)
        {
            int i = 0;
            foreach (var sub in m_list)
            {
                if (sub == nSubID)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        public string GetSubPath(long id)
        {
            // Child folders are named by the id padded to eight digits: id 1 becomes 00000001,
            // while a 17-digit timestamp id stays as is.
            return Path.Combine(m_address, id.ToString("d8"));
        }

        /// <summary>
        /// Writes infox.bin through saveinfo, ignoring its errors, then replaces data.bin by
        /// write-then-rename: the list is serialized to data_0.bin first, and a failure there
        /// reaches the caller before any existing file is touched.
        /// </summary>
        public void Save()
        {
            try
            {
                var infoPath = GetInfoPathx();

                using (FileStream stream = new FileStream(infoPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, FileOptions.WriteThrough))
                {
                    this.saveinfo(stream);
                }
            }
            catch { }

            var newDataPath = GetDataPath0();//需要覆盖的目录
            var oldDataPath = GetDataPath1();//先更新的目录

            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                using (FileStream stream = new FileStream(newDataPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, FileOptions.WriteThrough))
                {
                    formatter.Serialize(stream, m_list);
                }
            }
            catch { throw; }//新数据没写成时不动旧数据


            // An existing data.bin is renamed to data_1.bin, clearing any leftover of that name,
            // before data_0.bin is renamed into place; without data.bin the new file is simply
            // moved in.
            if (File.Exists(GetDataPath()))
            {

                //备份旧数据
                if (File.Exists(oldDataPath))
                {
                    File.Delete(oldDataPath);
                }
                File.Move(GetDataPath(), oldDataPath);

                //移动新版数据
                File.Move(newDataPath, GetDataPath());

                File.Delete(oldDataPath);
                return;
            }
            File.Move(newDataPath, GetDataPath());
        }

        //---------------------------------------------
        public virtual void loadinfo(FileStream stream)
        {
        }

        public virtual void saveinfo(FileStream stream)
        {

        }

        /// <summary>
        /// Reads infox.bin through the subclass's loadinfo, swallowing its errors, then the id
        /// list. A data_0.bin left without data.bin is promoted first. If data.bin cannot be
        /// deserialized and data_0.bin exists, that file is read instead and an exception there
        /// propagates; without it m_list keeps its previous contents. With neither file present the
        /// list is cleared.
        /// </summary>
        public void Load()
        {
            var infoPath = GetInfoPathx();
            FileInfo fi = new FileInfo(infoPath);

            if (fi.Exists)
            {
                try
                {
                    using (FileStream stream = new FileStream(infoPath, FileMode.Open))
                    {
                        loadinfo(stream);
                    }
                }
                catch { }

            }

            //------------------------
            var dataPath = GetDataPath();

            FileInfo fi2 = new FileInfo(dataPath);

            if (!File.Exists(dataPath) && File.Exists(GetDataPath0()))
            {
                File.Move(GetDataPath0(), dataPath);
            }

            if (fi2.Exists)
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new BookDataBinder();
                using (FileStream stream = new FileStream(dataPath, FileMode.Open))
                {
                    try
                    {
                        m_list = formatter.Deserialize(stream) as List<long>;
                        return;
                    }
                    catch
                    {
                        if (File.Exists(GetDataPath0()))
                        {
                            using (var newDataStream = new FileStream(GetDataPath0(), FileMode.Open))
                            {
                                m_list = formatter.Deserialize(newDataStream) as List<long>;
                            }
                        }
                        return;
                    }
                }
            }
            m_list.Clear();
        }

        public void MoveSub(long id, int toIndex, int fromIndex)
        {
            // Acts only when fromIndex is inside the list and holds id. Removing shifts later
            // entries down, so a forward move decrements toIndex: [a, b, c, d] moving a from 0 to
            // 3 removes it, inserts at 2 and gives [b, c, a, d].
            if (fromIndex < m_list.Count)
            {
                long cid = m_list[fromIndex];
                if (cid == id)
                {
                    m_list.RemoveAt(fromIndex);
                    if (toIndex > fromIndex) { toIndex--; }
                    m_list.Insert(toIndex, cid);
                    this.editdata();
                }
            }
        }
    }
    //-------------------------------------------------------------------

    public class PageInfoS : BaseN
    {

    }
    //-------------------------------------------------------------------
    public class BookshelfInfo : BaseN
    {
        /// <summary>
        /// Id counters shared by every shelf in the process; zero means not yet seeded.
        /// </summary>
        static long s_pageid = 0;
        static long s_bookid = 0;
        //新建一个页面id
        public static long NewPageID()
        {
            // Only the first id comes from the clock and later ones count up, so ids stay distinct
            // within a run without rereading the clock.
            if (s_pageid == 0)
            {
                s_pageid = GetNewID();
            }
            else
            {
                s_pageid++;
            }
            return s_pageid;
        }

        //新建一个笔记本id
        public static long NewBookID()
        {
            if (s_bookid == 0)
            {
                s_bookid = GetNewID();
            }
            else
            {
                s_bookid++;
            }
            return s_bookid;
        }

        static long GetNewID()
        {
            DateTime dt = DateTime.Now;
            // Fixed-width date and time fields down to milliseconds are concatenated into a
            // 17-digit number that grows with time.
            string idstr = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D3}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
            // The 1 ms pause keeps the page and book counters from seeding to the same value when
            // both seed back to back.
            Thread.Sleep(1);
            return long.Parse(idstr);
        }

        //默认是1 快速笔记
        public static int GetQuickNoteBookID()
        {
            return 1;
        }

        //LoadBookShelf 加载书架下的所有笔记本，返回1
        /// <summary>
        /// 加载书架下的所有笔记本。
        /// </summary>
        /// <param name="address"></param>
        /// <param name="quickNoteTitle"></param>
        /// <returns></returns>
        public int LoadBookShelf(string address, string quickNoteTitle = "Quick Note")
        {
            setpath(address);
            m_pageinfos.setpath(Path.Combine(address, "imgs"));

            Load();

            // Book id 1 is reserved for the quick-note book and is recreated whenever it is
            // missing from the shelf list; quickNoteTitle matters only at that moment.
            if (FindSub(GetQuickNoteBookID()) < 0)
            {
                BookConfig config = new BookConfig();
                config.coverid = 0;
                config.id = GetQuickNoteBookID();
                config.pagenum = 0;
                if (quickNoteTitle != null)
                {
                    config.title = quickNoteTitle;
                }
                else
                {
                    config.title = "Quick Note";
                }
                config.pagebkid = 0;
                config.colorid = 0;
                config.isdesk = 0;
                config.booklx = 1;
                CreateBook(config, config.id);
            }

            return 1;
        }

        //获取book list

        public List<BookConfig> GetBookConfigList()
        {
            List<BookConfig> list = new List<BookConfig>();
            // Reads each book's info from disk on every call; books whose config cannot be read
            // are left out, so the result can be shorter than the shelf list.
            foreach (var bookid in m_list)
            {
                BookInfoN book = new BookInfoN();
                book.setpath(GetSubPath(bookid));

                book.Load();
                if (book.m_config != null)
                {
                    list.Add(book.m_config);
                }
            }
            return list;
        }

        //返回笔记本ID
        public long CreateBook
            (BookConfig book, long bookid)
        {
            // -1 asks for a fresh id; any other value is used as given, which is how the
            // quick-note book gets id 1.
            if (bookid == -1)
            {
                book.id = NewBookID();
            }
            else
            {
                book.id = bookid;
            }

            BookInfoN bookinfo = new BookInfoN();
            bookinfo.setpath(GetSubPath(book.id));
            // editinfo saves the new book's config and empty page list before AddSub links it into
            // the shelf and saves the shelf.
            bookinfo.editinfo(book);

            AddSub(book.id);

            return book.id;
        }

        public void DeleteBook(long id)
        {
            // Loaded before DelSub because LoadBook returns null for ids no longer on the shelf,
            // and its page list is needed to delete the page folders, which live outside the book
            // folder.
            BookInfoN book = BookshelfUtilitis.bookshelfInfo.LoadBook(id);


            // Files are deleted only for an id that was actually on the shelf; IO errors
            // afterwards are swallowed.
            if (DelSub(id))
            {
                try
                {
                    if (Directory.Exists(GetSubPath(id)))
                    {
                        if (book != null)
                        {
                            if (book.m_list.Count != 0)
                            {
                                foreach (var pageid in book.m_list)
                                {
                                    BookshelfUtilitis.bookshelfInfo.DeletePage(pageid);
                                }
                            }

                        }
                        Directory.Delete(GetSubPath(id), true);//删除笔记本目录及下面子文件
                    }
                }
                catch
                {

                }
            }


        }


        public void SaveBook(BookConfig book)
        {
            BookInfoN bookinfo = new BookInfoN();
            bookinfo.setpath(GetSubPath(book.id));
            // Loading first keeps the stored page list, since editinfo rewrites data.bin from
            // m_list, which would otherwise be empty.
            bookinfo.Load();
            bookinfo.editinfo(book);
        }

        public void MoveBook(long id, int toIndex, int fromIndex)
        {
            MoveSub(id, toIndex, fromIndex);
        }

        public BookInfoN LoadBook(long bookid, bool load = true)
        {
            // Books missing from the shelf list give null even if their folder exists; load false
            // only sets up paths.
            if (FindSub(bookid) >= 0)
            {
                BookInfoN bookinfo = new BookInfoN();
                bookinfo.setpath(GetSubPath(bookid));
                if (load)
                {
                    bookinfo.Load();
                }
                return bookinfo;
            }
            return null;
        }

        //页信息
        public PageInfoS m_pageinfos = new PageInfoS();

        public string GetPagePath(long pageid)
        {
            return m_pageinfos.GetSubPath(pageid);
        }

        //CreateNewPage 创建新页面对象
        public BookClass.PageInfo CreateNewPage()
        {
            BookClass.PageInfo pi = new BookClass.PageInfo();
            pi.pageid = NewPageID();
            pi.pagepath = this.GetPagePath(pi.pageid);

            pi.PImgInfo = new List<BookClass.PageImgInfo>();
            pi.PRecInfo = new List<BookClass.PageRecInfo>();

            return pi;
        }

        //SavePage 保存指定页信息
        public void SavePage(BookClass.PageInfo pi)
        {
            // The path is recomputed from the id before saving, so a stale pagepath in the record
            // is overwritten.
            pi.pagepath = this.GetPagePath(pi.pageid);
            PageInfoN pageinfo = new PageInfoN();

            pageinfo.setpath(pi.pagepath);
            // Saving through editdata also writes an empty data.bin in the page folder, since
            // pages keep no child list.
            pageinfo.editinfo(pi);
        }

        //删除页
        public void DeletePage(long pageid)
        {
            string path = this.GetPagePath(pageid);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        //LoadPage 加载指定页信息。
        public PageInfoN LoadPage(long pageid)
        {

            // Never returns a null page record: a missing or unreadable infox.bin is replaced by
            // an empty default page with the computed path.
            PageInfoN pageinfo = new PageInfoN();

            pageinfo.setpath(m_pageinfos.GetSubPath(pageid));

            pageinfo.Load();
            if (pageinfo.m_pageinfo == null)
            {
                BookClass.PageInfo pinfo = new BookClass.PageInfo();
                pinfo.pageid = pageid;
                pinfo.pagebackgound = 0;
                pinfo.pagepath = BookshelfUtilitis.bookshelfInfo.GetPagePath(pageid);
                pinfo.PImgInfo = new List<BookClass.PageImgInfo>();
                pinfo.PRecInfo = new List<BookClass.PageRecInfo>();
                pageinfo.m_pageinfo = pinfo;
            }
            return pageinfo;
        }
    }
    //-------------------------------------------------------------------

    public class BookInfoN : BaseN
    {
        public BookConfig m_config;

        /// <summary>
        /// A book's infox.bin holds its BookConfig; unreadable content leaves m_config null, which
        /// GetBookConfigList uses to skip the book.
        /// </summary>
        public override void loadinfo(FileStream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new BookDataBinder();
            try
            {
                m_config = formatter.Deserialize(stream) as BookConfig;
            }
            catch
            {
                m_config = null;
            }
        }

        public override void saveinfo(FileStream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, m_config);
        }

        public void editinfo(BookConfig config)
        {
            m_config = config;
            this.editdata();
        }

        public void MovePage(long id, int toIndex, int fromIndex)
        {
            MoveSub(id, toIndex, fromIndex);
        }
    }

    //-------------------------------------------------------------------

    public class PageInfoN : BaseN
    {
        public LeNoteApi.BookClass.PageInfo m_pageinfo;

        //-------------------------------------------------------------------
        public override void loadinfo(FileStream stream)
        {
            // A page's infox.bin holds its PageInfo; a failed read leaves m_pageinfo null, which
            // LoadPage replaces with a default.
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new BookDataBinder();
            try { m_pageinfo = formatter.Deserialize(stream) as LeNoteApi.BookClass.PageInfo; } catch { m_pageinfo = null; }
        }

        public override void saveinfo(FileStream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, m_pageinfo);
        }

        public void editinfo(LeNoteApi.BookClass.PageInfo config)
        {
            m_pageinfo = config;

            this.editdata();
        }
    }

}
