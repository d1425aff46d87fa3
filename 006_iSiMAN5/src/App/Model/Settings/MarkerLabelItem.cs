/*
 * Describes one marker label choice: an identifier, a display title and a LookuptableFormat. Each
 * setter notifies only on a real change.
 */
using iSiMAN5.App.Enums;
using iSiMAN5.App.Model.Base;
using System;
using System.Xml.Serialization;

namespace iSiMAN5.App.Model.Settings
{
    public class MarkerLabelItem : NotifyPropertyChangedBase
    {
        private string _Id;
        public string Id
        {
            get => _Id;
            set
            {
                if (string.Equals(_Id, value, StringComparison.Ordinal))
                    return;
                _Id = value;
                OnPropertyChanged();
            }
        }

        private string _Title;
        /// <summary>
        /// The title is excluded from XML serialization, so only Id and LookuptableFormat are
        /// written out. After loading, Title is unset until code assigns it again.
        /// </summary>
        [XmlIgnore]
        public string Title
        {
            get => _Title;
            set
            {
                if (string.Equals(_Title, value, StringComparison.Ordinal))
                    return;
                _Title = value;
                OnPropertyChanged();
            }
        }

        private LookuptableFormat _LookuptableFormat;
        public LookuptableFormat LookuptableFormat
        {
            get => _LookuptableFormat;
            set
            {
                if (_LookuptableFormat == value)
                    return;
                _LookuptableFormat = value;
                OnPropertyChanged();
            }
        }
    }
}
