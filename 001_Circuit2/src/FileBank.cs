using System;
using System.Collections.Generic;

namespace Circuit2
{
    /// <summary>
    /// The files parts made at random draw from; it starts with a blank image.
    /// </summary>
    public class FileBank
    {
        public static readonly FileBank Instance = new FileBank();

        /// <summary>
        /// A one-pixel PNG.
        /// </summary>
        static readonly byte[] blankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

        public List<FileData> Images { get; } = new List<FileData> { new FileData { FileName = "blank.png", Bytes = blankPng } };

        public FileData GetImage(Random random) => Images[random.Next(Images.Count)];
    }
}
