/*
 * A dialog view model for creating a new notebook. It holds the chosen cover and page background
 * indexes for binding, and exposes one command. When the entered title is not blank, the command
 * logs the title and hands creation to the main view model.
 */
using System;
using System.Windows.Input;
using KTCore.MVVM;


namespace TelveRia
{
    /// <summary>
    /// View 和 Model 之间的中间件
    /// 之所以需要这个桥梁 是为了让 Model 层 完全抽象成 业务逻辑
    /// 在 WPF 项目中为了 除去 View 和 Xaml 直接操作 Model 层的行为
    /// 所以才需要 View Model .
    ///       被允许的行为就是 绑定和数值类型 转换器
    /// </summary>
    public class AddNewNoteBookViewModel : LoadingViewModel
    {
        public MainViewModel _mainModel;
        AddNewNoteBook _newbook;
        int _noteBookBackgroundIndex = 0;
        int _noteBookPageBackgroundIndex = 0;
     
        public AddNewNoteBookViewModel(MainViewModel mainModel,AddNewNoteBook newbook)
        {
            _mainModel = mainModel;
            _newbook = newbook;
        }

        public int NoteBookBackgroundIndex
        {//笔记本的背景索引
            get { return _noteBookBackgroundIndex; }
            set { if (_noteBookBackgroundIndex != value) { _noteBookBackgroundIndex = value; NotifyPropertyChanged("NoteBookBackgroundIndex"); } }
        }
        public int NoteBookPageBackgroundIndex
        {//笔记本的背景纸张索引
            get { return _noteBookPageBackgroundIndex; }
            set { if (_noteBookPageBackgroundIndex != value) { _noteBookPageBackgroundIndex = value; NotifyPropertyChanged("NoteBookPageBackgroundIndex"); } }
        }

        private ICommand _creatNewNoteBookCommand;
        /// <summary>
        /// 当我们建立新笔记时的命令
        /// </summary>
        public ICommand CreatNewNoteBookCommand
        {
            get
            {
                // The command is created on first read and cached, so every binding gets the same
                // instance.
                return this._creatNewNoteBookCommand ?? (this._creatNewNoteBookCommand = new DelegateCommand(this.OnCreatNewNoteBookCommand));
            }
        }

        void OnCreatNewNoteBookCommand()
        {
            // A whitespace-only title such as "   " trims to length 0, so the command does nothing
            // and shows no message; creation itself is delegated to the main view model.
            if (_newbook.NoteBookTitle.Text.Trim().Length>0)
            {
                Console.WriteLine(_newbook.NoteBookTitle.Text);
                _mainModel.OnCreateBookCommand();
            }
        }
    }
}
