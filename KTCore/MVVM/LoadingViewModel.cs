namespace KTCore.MVVM
{
    /// <summary>
    /// View-model base whose view calls Load when it loads: OnLoad runs, then IsLoaded is set,
    /// so OnLoad can tell the first load from later ones.
    /// </summary>
    public class LoadingViewModel : PropertyChangedBase
    {
        public bool IsLoaded { get; private set; }

        public void Load()
        {
            OnLoad();
            IsLoaded = true;
        }

        protected virtual void OnLoad()
        {
        }
    }
}
