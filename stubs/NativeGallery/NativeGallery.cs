// Stand-in for the NativeGallery plug-in (not the plug-in's code): saves the image as PNG into persistentDataPath/Gallery/<album>/<filename>.
using System.IO;
using UnityEngine;

public static class NativeGallery {
    public enum Permission { Granted = 1 }

    public static Permission SaveImageToGallery(Texture2D image, string album, string filename) {
        string path = Path.Combine(Application.persistentDataPath, "Gallery", album, filename);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, image.EncodeToPNG());
        return Permission.Granted;
    }
}
