using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Drawing.Imaging;
using System.Security.Permissions;

namespace JaltaTia.CommonLibrary
{
    /// <summary>
    /// EMF and WMF have no value of their own, so GetFileExt sorts emz files under WMZ.
    /// </summary>
    public enum ImageType { NonImage = 0, JPEG = 1, PNG = 2, GIF = 3, WMZ = 4, BMP = 5, CompressedJPEG = 6, MaxCompJPEG = 7 };

    /// <summary>
    /// Only callers signed with the matching strong-name public key may link to this class.
    /// </summary>
    [StrongNameIdentityPermission(SecurityAction.LinkDemand, PublicKey = "00240000048000009400000006020000002400005253413100040000010001002709CE6F2693CF0ACA86EBA8D7F92DF55F94923BBC620BCB365F8478CCA38305A65B21B9ECE9FA023D6746C0829C13F2F3623F5B15AC3473D71FD3518BBC6A2A69F1FE69A35C1CF643D50C575B51CF965C247566D6E3A7654F4901BFF8CE5139EC4BA0DC2DE772E5C0342E27A8B576633455B5D20F13FB9EA63A2E4D30C3F7CB")]

    public class CommonImage
    {
        /// <summary>
        /// Return the file type
        /// </summary>
        /// <param name="strFileName">Name of file</param>
        /// <returns>The type of images</returns>
        public static ImageType GetFileExt(string strFileName)
        {
            //Get the extension of the file and make it lower cap.
            string[] spFileName = strFileName.Split('.');
            // The last part after a dot is taken as the extension; "photo.JPG" gives "JPG", and a
            // name with no dot gives the whole name.
            string strExt = spFileName[spFileName.Length - 1];
            // Always replaced by the switch below, since the default case sets NonImage.
            ImageType it = ImageType.JPEG;

            // Case is ignored, so "PNG" and "png" match the same branch.
            switch (strExt.Trim('.').ToLower())
            {
                case "gif":
                    it = ImageType.GIF;
                    break;
                case "png":
                    it = ImageType.PNG;
                    break;
                case "jpg":
                    it = ImageType.JPEG;
                    break;
                case "jpeg":
                    it = ImageType.JPEG;
                    break;
                case "wmz":
                    it = ImageType.WMZ;
                    break;
                // Compressed EMF files are handled the same way as compressed WMF files.
                case "emz":
                    it = ImageType.WMZ;
                    break;
                default:
                    it = ImageType.NonImage;
                    break;
            }
        
            return it;
        }

        /// <summary>
        /// Opens an image from path into a memory stream
        /// </summary>
        /// <param name="strPathToImage">path to the image</param>
        /// <returns>An image object with path to image saved in attribute</returns>
        public static Image OpenImage(string strPathToImage)
        {
           
            //Image.FromFile keeps the file locked, hence the file is read into memory and closed.
            FileStream fsPic = System.IO.File.OpenRead(strPathToImage);
            // The buffer is sized to the whole file, so each image is held in memory in full.
            byte[] data = new byte[fsPic.Length];
            fsPic.Read(data, 0, data.Length);
            fsPic.Close();
            // The memory stream is left open, because GDI+ needs the stream to stay usable for as
            // long as the image is alive.
            MemoryStream ms = new MemoryStream(data);

            return Image.FromStream(ms);
        }

        /// <summary>
        /// Attepmts to load an bitmap image from the stream
        /// </summary>
        /// <param name="appAssembly">The assembley in which the resource is embeded</param>
        /// <param name="strResourceName">The full name of the image resource, e.g. HeaderPanelControl.explode.ico</param>
        /// <returns>An bitmap image, if it fails it will return null</returns>
        public static Bitmap LoadImageFromResource(Assembly appAssembly, String strResourceName)
        {
            // Returns null when there is no resource by that exact, case-sensitive name, and then
            // the method returns null too.
            System.IO.Stream s = appAssembly.GetManifestResourceStream(strResourceName);

            // Load the bitmap
            Bitmap bmpImage = null;
            if(s != null)
                bmpImage = (Bitmap)Image.FromStream(s);                        

            // Make it transparent
            if (bmpImage != null)
                bmpImage.MakeTransparent(Color.White);

            // White pixels in the loaded bitmap have been made transparent.
            return bmpImage;
        }


        /// <summary>
        /// Loads the icon image from an embedded resource that best fits szIcon, and returns null
        /// when the resource name is not found.
        /// </summary>
        public static Icon LoadIconFromResource(Assembly assembly, String resourceName, Size szIcon)
        {
            // Attempt to load the icon
            System.IO.Stream s = assembly.GetManifestResourceStream(resourceName);

            // Set the icon to null so,
            // if we fail to locate one, we just return null
            Icon newIcon = null;

            // Make sure the resource was found
            if (s != null)
            {
                // Load in the icon
                newIcon = new Icon(s, szIcon);
            }

            return newIcon;
        }
    }
}
