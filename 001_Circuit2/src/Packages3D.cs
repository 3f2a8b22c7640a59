/*
 * Keeps a string-keyed cache of SceneKit nodes, and opens the bundled packages3d stream as a
 * read-only zip archive on first use.
 */
using System;
using System.IO.Compression;
using SceneKit;

namespace Circuit2
{
    public static class Packages3D
    {
        static readonly Utilities.Cache<string, SCNNode> loaded = new Utilities.Cache<string, SCNNode> ();
        static readonly Lazy<ZipArchive> zip = new Lazy<ZipArchive>(() =>
        {
            return new ZipArchive (Bundle.GetStream ("packages3d", 4), ZipArchiveMode.Read);
        });
    }
}
