/*
 * Holds a device's raw image bytes and its hotspot list. Images first decodes the bytes as a
 * single image and, if that throws, reads them as a sequence of length-prefixed images.
 */
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Drawing;


namespace IxreRia.BLManager.Entities
{
    public class DevicePicture
    {
        public byte[] ImageData
        { 
            get;set;
        }

        /// <summary>
        /// Created in the constructor and never reassigned, so Hotspots is never null.
        /// </summary>
        readonly Hotspots _hotspots;

        public DevicePicture()
        {            
            _hotspots = new Hotspots();            
        }

        public Hotspots Hotspots
        {
            get { return _hotspots; }
        }

        /// <summary>
        /// Fallback layout: a 4-byte length, then that many image bytes, repeated. Example: 100
        /// followed by 100 bytes, then 50 followed by 50 bytes gives two bitmaps; i follows the
        /// read offset until it reaches the total length.
        /// </summary>
        public List<Bitmap> Images
        {
            get
            {
                try
                {
                    List<Bitmap> ret = new List<Bitmap>();
                    ret.Add(Utils.ByteArrayToImage(ImageData));
                    return ret;
                }
                catch
                {
                    //old background image.        
                    List<Bitmap> ret = new List<Bitmap>();
                    MemoryStream memStream = new MemoryStream(ImageData);
                    var rd = new BinaryReader(memStream);
                    int ln = ImageData.Length;
                    int i = 0;
                    while (i < ln)
                    {
                        var len = rd.ReadInt32();
                        i += 4;
                        i += len;
                        var data = rd.ReadBytes(len);
                        ret.Add(Utils.ByteArrayToImage(data));
                    }
                    return ret;
                }
            }
        }
    }    
}
