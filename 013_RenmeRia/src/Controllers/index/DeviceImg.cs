/*
 * Shows the current device's picture as an img element, sizing the element to the picture and
 * pointing its src at a temporary file. Once bound, it listens to EventController for device and
 * profile changes and reloads the image for the current device. Each picture is written to disk at
 * most once per device ID and image index. The result is kept in a static cache shared by every
 * instance, so later lookups return the stored path and size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using MonoMac.WebKit;
using IxreRia.BLManager.Entities;
using RenmeRia.HtmlControls;

namespace RenmeRia.Controllers.index
{
    public class DeviceImg : RenmeRia.HtmlControls.Image
    {
        /// <summary>
        /// Static, so it holds the height of the picture most recently shown by any instance, and
        /// zero until one is shown.
        /// </summary>
        private static int _ImgHeight;

        #region Constructors
        public DeviceImg(DomElement bound) : base(bound) {}
        #endregion

        #region Properties
        /// <summary>
        /// The outer key is the device ID and the inner key is the image index. Entries are never
        /// removed, so each temp file written stays listed here for the life of the process.
        /// </summary>
        private static Dictionary<Guid, Dictionary<int, ImageData>> imageDataCache = new Dictionary<Guid, Dictionary<int, ImageData>>();
        public static int ImgHeight
        {
            get { return _ImgHeight; }
        }

        public string Src
        {
            get { return HtmlUtils.GetStringAttributeValueJSByID(bound, Id, "src"); }
            set { HtmlUtils.SetStringAttributeValueJSByID(bound, Id, "src", value); }
        }

        #endregion

        #region HtmlControls.Control
        #region Methods
        protected override void HandlePostBind (DomDocument document)
        {
            EventController.Instance.ProfileChanged += HandleEventControllerInstanceProfileChanged;
            EventController.Instance.DeviceChanged += HandleEventControllerInstanceDeviceChanged;
        }

        private void HandleEventControllerInstanceDeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            if (e.Item.ID != Guid.Empty)
            {
                UpdateDeviceImage(e.Item);
            }
        }

        private void HandleEventControllerInstanceProfileChanged(object s, ProfileChangedEventArgs e)
        {
            if (e.Item != null)
            {
                // It reloads from the controller's current device rather than from the profile in
                // the event args; UpdateDeviceImage ignores an empty ID.
                UpdateDeviceImage(EventController.Instance.Device);
            }
        }
        
        public class ImageData {
            private readonly string path;
            private readonly Guid devID;
            private readonly Size size;
            public ImageData ( Guid devID, string path, Size size ) {
                this.devID = devID;
                this.path = path;
                this.size = size;
            }
            public Guid DevID { get { return devID; } }
            public string Path { get { return path; } }
            public Size Size { get { return size; } }            
        }        
        
        private static ImageData ExtractData ( Guid iD, int index ) {
            var dev = new Device(iD);
            // Path.GetTempFileName already returns a full path and creates an empty file there, so
            // Path.Combine yields that path unchanged and Save then overwrites the file.
            var tempPath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
            dev.DevicePicture.Images[index].Save(tempPath);
            return new ImageData ( iD, tempPath, dev.DevicePicture.Images[index].Size );
        }
        
        /// <summary>
        /// On a miss it creates the inner dictionary if needed and extracts the image; on a hit it
        /// returns the existing ImageData without touching the device. For example, two calls for
        /// the same ID with index 0 write one file and return the same object.
        /// </summary>
        public static ImageData GetAndCacheImageData ( Guid id, int index = 0 ) 
        {
            Dictionary<int, ImageData> dic;
            
            if ( !imageDataCache.TryGetValue(id, out dic) ) {
                dic = new Dictionary<int, ImageData>();
                imageDataCache.Add(id, dic);
            } 
            
            if ( !dic.ContainsKey(index))
                dic.Add(index, ExtractData(id, index));
                
            return imageDataCache[id][index];
        }
        
        private void UpdateDeviceImage(DeviceInfoStruct deviceInfo)
        {
            if (deviceInfo.ID == Guid.Empty)
                return;
            
            var i = GetAndCacheImageData( deviceInfo.ID );
            
            Width = i.Size.Width;
            Height = i.Size.Height;
            _ImgHeight = i.Size.Height;
            // Width and Height are taken from the saved picture, so the element shows the picture
            // at its own pixel size.
            Src =i.Path;
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            HandlePostBind(document);
        }

        #endregion
        #endregion
    }
}
