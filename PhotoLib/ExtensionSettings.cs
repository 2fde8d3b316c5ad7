/*
 * Base class for an extension's settings: it reads app-wide values such as the event names through
 * a weakly held app configuration and raises change notifications when they are set. Subclasses
 * supply the validation. Reads fall back to false or an empty string when no configuration is
 * attached or it has been collected, but setters need a live one.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Data;

namespace PhotoLib
{
    public abstract class ExtensionSettings : IExtensionSettings, IValidateSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// A weak reference, so these settings do not keep the app configuration alive; once it is
        /// collected, AppConfig reads null.
        /// </summary>
        private WeakReference _appConfigReference;

        /// <summary>
        /// internalName is the internal name we use to distinguish
        /// one extension from another.
        /// </summary>
        public ExtensionSettings(string internalName)
        {
            ID = internalName;
        }

        #region IExtensionSettings Members

        public string ID
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool CanProcessPhotos
        {
            // False when no live AppConfig is available.
            get
            {
                if (AppConfig != null)
                    return AppConfig.CanProcessPhotos;
                else
                    return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Notify(string propertyName)
        {
            // The null check makes raising the event a no-op when nothing is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IValidateSettings Members

        /// <summary>
        /// Subclasses check the bound values in the group and report failure through errorMessage.
        /// </summary>
        public abstract bool Validate(BindingGroup bg, ref string errorMessage);

        public abstract bool ValidateUntouched(ref string errorMessage);

        #endregion

        /// <summary>
        /// Kept out of XML serialization, so a reloaded instance has no configuration until one is
        /// assigned.
        /// </summary>
        [XmlIgnore]
        public IAppConfig AppConfig
        {
            get
            {
                // Target is null after collection, and the cast gives null if the object is not an
                // IAppConfig.
                if (_appConfigReference != null)
                    return _appConfigReference.Target as IAppConfig;
                return null;
            }

            set
            {
                // Assigning null still creates a reference, whose Target is null, so the getter
                // returns null.
                _appConfigReference = new WeakReference(value);
            }
        }

        [XmlIgnore]
        public string EventName
        {
            get
            {
                if (AppConfig != null)
                    return AppConfig.EventName;
                else
                    return "";
            }
            set
            {
                // With no live AppConfig this throws NullReferenceException, and Notify is never
                // reached.
                AppConfig.EventName = value;
                Notify("EventName");
            }
        }

        [XmlIgnore]
        public string FacebookEventName
        {
            get
            {
                if (AppConfig != null)
                    return AppConfig.FacebookEventName;
                else
                    return "";
            }
            set
            {
                // Same precondition as EventName: this needs a live AppConfig.
                AppConfig.FacebookEventName = value;
                Notify("FacebookEventName");
            }
        }
        #endregion
    }
}
