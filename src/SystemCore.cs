/*
 * Supplies device location and device details through a lazily created singleton. One static
 * GeoCoordinateWatcher, built on first need, serves every location call. position falls back to
 * the last good fix saved in the session when the watcher has none. With a debugger attached, both
 * permission and position return fixed answers without touching the watcher.
 */
using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using Microsoft.Phone;
using System.Windows.Media.Animation;
using System.Device.Location;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Messaging;


namespace ZALDATIA
{
    public class SystemCore
    {
        private static GeoCoordinateWatcher watcher = null;

        /// <summary>
        /// Creates and starts the watcher once, at high accuracy with a 20 m movement threshold.
        /// Later calls do nothing.
        /// </summary>
        public static void init_watcher()
        {
            if (watcher == null)
            {
                watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
                watcher.MovementThreshold = 20;
                watcher.Start();
            }
        }


        private static SystemCore instance = null;

        SystemCore() { }

        public static SystemCore Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SystemCore();
                }
                return instance;
            }
        }

        public void init()
        {
            init_watcher();
        }

        public bool LocationPermission
        {
            get
            {
                if (Debugger.IsAttached) return true;

                init_watcher();
                // Only an explicit Denied gives false. A permission that is still unknown counts
                // as granted.
                if (watcher.Permission == GeoPositionPermission.Denied)
                    return false;
                else
                    return true;
            }
        }

        public LatLng position()
        {
            if (Debugger.IsAttached)
            {
                // Debug runs skip the watcher and always report this fixed coordinate.
                return new LatLng(31.174740, 121.602290);
            }
            else
            {
                init_watcher();

                GeoCoordinate coordinate = watcher.Position.Location;
                LatLng latlng = new LatLng(coordinate.Latitude, coordinate.Longitude);

                // If there is no fix yet, return the coordinate saved by an earlier valid call
                // when the session holds one. Otherwise fall through and return the NaN position
                // itself.
                if (latlng.IsNaN)
                {
                    if (Utils.session("latlng") != null)
                    {
                        Dictionary<string, object> LatLngSession = Utils.session("latlng") as Dictionary<string, object>;
                        return new LatLng(Convert.ToDouble(LatLngSession["Latitude"]), Convert.ToDouble(LatLngSession["Longitude"]));
                    }
                }
                else
                {
                    // Each valid fix overwrites the session copy, which later NaN reads fall back
                    // to.
                    Dictionary<string, object> LatLngSession = new Dictionary<string, object>();
                    LatLngSession["Latitude"] = latlng.Latitude;
                    LatLngSession["Longitude"] = latlng.Longitude;
                    Utils.session("latlng", LatLngSession);
                }
                return latlng;
            }
        }

        public Dictionary<string, object> device_info()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict["DeviceManufacturer"] = DeviceExtendedProperties.GetValue("DeviceManufacturer");
            dict["DeviceName"] = DeviceExtendedProperties.GetValue("DeviceName");
            // The unique id comes back as bytes and is stored as the result of Utils.hex.
            dict["DeviceUniqueId"] = Utils.hex((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId"));
            dict["DeviceFirmwareVersion"] = DeviceExtendedProperties.GetValue("DeviceFirmwareVersion");
            dict["DeviceHardwareVersion"] = DeviceExtendedProperties.GetValue("DeviceHardwareVersion");

            return dict;
        }


    }
}
