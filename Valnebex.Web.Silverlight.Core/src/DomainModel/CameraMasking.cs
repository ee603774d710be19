/*
 * Holds a camera's masking settings as XML attributes, matching the four properties VideoMasker
 * draws from, and raises a change notification for each property whose value changes.
 */
using System.Xml.Serialization;

namespace Valnebex.Web.Silverlight.Core.DomainModel
{
    public class CameraMasking : NotifyPropertyChangedBase
    {
        [XmlAttribute]
        public byte[] BlockMapBytes { get { return this._BlockMapBytes; } set { if (this._BlockMapBytes != value) { this._BlockMapBytes = value; OnPropertyChanged("BlockMapBytes"); } } }
        private byte[] _BlockMapBytes;

        [XmlAttribute]
        public int UseMasking { get { return this._UseMasking; } set { if (this._UseMasking != value) { this._UseMasking = value; OnPropertyChanged("UseMasking"); } } }
        private int _UseMasking;

        [XmlAttribute]
        public int BlocksPerRow { get { return this._BlocksPerRow; } set { if (this._BlocksPerRow != value) { this._BlocksPerRow = value; OnPropertyChanged("BlocksPerRow"); } } }
        private int _BlocksPerRow;

        [XmlAttribute]
        public int BlocksPerColumn { get { return this._BlocksPerColumn; } set { if (this._BlocksPerColumn != value) { this._BlocksPerColumn = value; OnPropertyChanged("BlocksPerColumn"); } } }
        private int _BlocksPerColumn;
    }
}
