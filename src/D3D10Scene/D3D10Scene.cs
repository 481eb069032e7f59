/*
 * Declares the shared vocabulary for a Direct3D 10 scene: view identifiers, numbered state codes,
 * callback signatures, and plain data holders for a control's location, a scroll position and a
 * camera. There is no behaviour here. Each class pairs public fields with read-only properties, so
 * callers can write the fields directly while other code reads them through the properties.
 */
using System.Windows.Forms;
#pragma warning disable 168, 219, 414
namespace D3D10Scene
{
    /// <summary>
    /// The view the host is told about. MainMenu is 0, so a new scene starts on the main menu.
    /// </summary>
    public enum eVT
    {
        MainMenu,
        CarouselView,
        SearchView,
        DetailsView,
        Unknown
    }
    /// <summary>
    /// Explicit values fix each state's number, so casts to and from int keep their meaning even if
    /// members are reordered.
    /// </summary>
    public enum eFMEState
    {
        Standby = 0,
        IntoCarousel = 1,
        InitializeScrollUp = 2,
        ScrollingUp = 3,
        InitializeScrollDown = 4,
        ScrollingDown = 5,
        ScrollingToDetails = 6,
        WindingDetailsUp = 7,
        WindingDetailsDown = 8,
        ScrollingDetailsVertically = 9,
        WindingDetailsBackUp = 10,
        Scrolling = 11
    }
    public delegate void NearViewSelect(ControlLocationInfo item);
    /// <summary>
    /// The views travel as uint rather than eVT, so callers must cast; for example,
    /// (uint)eVT.DetailsView is 3.
    /// </summary>
    public delegate void ViewTransitionCallback(uint fromView, uint toView);
    public delegate void PictureCallback2();
    public delegate void PositionCallback();
    public delegate void BitmapCallback();
    /// <summary>
    /// Only five fields have properties; row, column, selectedIndex and foundColumn can be reached
    /// only through their public fields.
    /// </summary>
    public class ControlLocationInfo
    {
        public float Width { get { return this.width; } }
        public float Height { get { return this.height; } }
        public float YPos { get { return this.ypos; } }
        public float XPos { get { return this.xpos; } }
        public float MediaPos { get { return this.mediaLocation; } }
        public ControlLocationInfo()
            : base()
        {
        }
        /// <summary>
        /// All fields start at zero or false, so a new instance describes a zero-size control at
        /// the origin.
        /// </summary>
        public float xpos = 0;
        public float ypos = 0;
        public float width = 0;
        public float height = 0;
        public uint row = 0;
        public uint column = 0;
        public float mediaLocation = 0;
        public int selectedIndex = 0;
        public bool foundColumn = false;
    }
    public class ScrollOverInfo
    {
        /// <summary>
        /// Being uint, these coordinates cannot hold negative offsets.
        /// </summary>
        public uint x = default(uint);
        public uint y = default(uint);
        public ScrollOverInfo()
            : base()
        {
        }
    }
    public class CameraInfo
    {
        public float XPos { get { return this.xpos; } }
        public float YPos { get { return this.ypos; } }
        public float ZPos { get { return this.zpos; } }
        public float XLook { get { return this.xlook; } }
        public float YLook { get { return this.ylook; } }
        public float ZLook { get { return this.zlook; } }
        public CameraInfo()
            : base()
        {
        }
        /// <summary>
        /// A new CameraInfo has both its position and its look point at the origin until the fields
        /// are set.
        /// </summary>
        public float xpos = default(float);
        public float ypos = default(float);
        public float zpos = default(float);
        public float xlook = default(float);
        public float ylook = default(float);
        public float zlook = default(float);
    }
}
