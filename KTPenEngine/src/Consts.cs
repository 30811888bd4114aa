using System;
using System.IO;

namespace KTPenEngine
{
    /// <summary>Folders of the notebook store, beside Config's folder under CommonDocuments\Evritra\Le-Note.</summary>
    public static class Consts
    {
        /// <summary>The notebook store: the shelf, its notebooks and pages, `.Lnk` shortcuts and camera pictures.</summary>
        public static readonly string PictureFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Evritra", "Le-Note", "TelveRia", "Notes");

        /// <summary>Page preview PNGs.</summary>
        public static readonly string SavePictureFolder = Path.Combine(PictureFolder, "Previews");
    }
}
