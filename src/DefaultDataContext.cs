/*
 * Binding source that exposes a site name read from SystemConfig and two progress-bar values kept
 * in a private dictionary. It raises PropertyChanged only when a progress value actually changes,
 * so bound controls refresh just then.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace ZALDATIA
{
    public class DefaultDataContext : INotifyPropertyChanged
    {
        public DefaultDataContext()
        {
            this.data = new Dictionary<string, object>();
            this.data["ProgressBarText"] = "Loading...";
            this.data["ProgressBarShow"] = false;
        }

        /// <summary>
        /// Backing store for the progress-bar values. The constructor seeds both keys, so the
        /// getters' casts never meet a missing key.
        /// </summary>
        private Dictionary<string, object> data;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }



        /// <summary>
        /// Read-only and never announced through PropertyChanged, so bindings see it only when they
        /// first read it.
        /// </summary>
        public string SiteName
        {
            get { return (string)SystemConfig.getData()["site_name"]; }
        }


        public string ProgressBarText
        {
            get { return (string)this.data["ProgressBarText"]; }
            set
            {
                // Assigning the same text again raises no event.
                if (value != (string)this.data["ProgressBarText"])
                {
                    this.data["ProgressBarText"] = value;




                    NotifyPropertyChanged("ProgressBarText");
                }
            }
        }
        public bool ProgressBarShow
        {
            get { return (bool)this.data["ProgressBarShow"]; }
            set
            {
                if (value != (bool)this.data["ProgressBarShow"])
                {
                    this.data["ProgressBarShow"] = value;

                    NotifyPropertyChanged("ProgressBarShow");
                }
            }
        }



    }
}
