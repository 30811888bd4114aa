/*
 * Defines the contract for a page-turning book view: turning and dragging pages, setting the start
 * page, showing page numbers, taking snapshots, rotating, and refreshing bound items. It also
 * carries events for blocked turns and finished animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace KTPenEngine
{
    
    public interface IBook
    {
        void ShowPageNumber();
        void HidePageNumber();
        event EventHandler CannotTurnPage;//屏蔽翻页回调事件
        event EventHandler AnimationCompleted;
        void RotateTransBook(int mode);
        void SnapshotPage();

        bool IsOneTouch{get;set;}
        void ClearStartPage();
        void SetStartPage(int pageindex);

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
