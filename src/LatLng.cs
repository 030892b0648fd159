/*
 * Stores a coordinate pair as text rounded to five decimals, turning NaN inputs into zero.
 */
namespace ZALDATIA
{
 public   class LatLng
    { 
        string lat;
        string lng;
        public LatLng(double lat, double lng) {
            // Keeps at most five decimals and drops trailing zeros, so 116.3974289 becomes
            // "116.39743".
            this.lat = double.IsNaN(lat) ? "0" : lat.ToString("0.#####");
            this.lng = double.IsNaN(lng) ? "0" : lng.ToString("0.#####");
        }
        /// <summary>
        /// 经度
        /// </summary>
        public string Longitude {
            get { return lng; }
        }
        /// <summary>
        /// 纬度
        /// </summary>
        public string Latitude {
            get { return lat; }
        }
        public bool IsNaN {
            get {
                // Also true for a real 0,0 point or tiny values like 0.000001, which format to
                // "0".
                return lat == "0" && lng == "0";
            }
        }
        public override string ToString()
        {
            return "lng:" + Longitude + "/lat:" + Latitude;
        }
    }
}
