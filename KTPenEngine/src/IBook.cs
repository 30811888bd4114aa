using System;
using System.Collections;
using System.Collections.Generic;

namespace KTPenEngine
{
    
    public interface IBook
    {
        void Visiblepagemun();
        void Hiddenpagemun();
        event EventHandler CannotTurnPage;//屏蔽翻页回调事件
        event EventHandler AnimationCompleted;
        void RotateTransBook(int mode);
        void pagetu();

        bool isonetouch{get;set;}
        void clearstartPage();
        void statpageindex(int pageindex);

        void DropPage();
        bool IsPageDragging();

        void ClearPageStatus();

        int MaxPageCount { get; }
        bool TurnPage(bool forward);
        bool IsRendering
        {
            get;
        }

        IEnumerable ItemsSource { get; set; }
        void RefreshItems();

        bool Focus();
    }
}
