using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Class ManagedVScrollBar which inherits the VScrollBar and set the
    /// Top,Left,width,height internally
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "The class is instantiated in the Designer.cs file.")]
    public class ManagedVScrollBar : VScrollBar
    {
        #region Constructors/Destructors
        /// <summary>
        /// Constructor of class
        /// </summary>
        public ManagedVScrollBar()
        {
            // Taken out of the tab order, and any focus it does get is handed back to the parent.
            // The bar never keeps keyboard focus, so keys go to the control that owns it.
            TabStop = false;

            //Register for focus setting event
            GotFocus += ReflectFocus;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Method to sets the focus to the parent control
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        void ReflectFocus(object source, System.EventArgs e)
        {
            // Assumes the bar is already sited in a parent. GotFocus only fires for a control that
            // is shown in a form, and such a control has one.
            Parent.Focus();
        }

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Windows.Forms.ScrollBar", Justification = "No results needed.")]
        void InitializeComponent()
        {
            SuspendLayout();
            ResumeLayout(false);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Property of ManagedVScrollBar class,for setting the
        /// top of the scroll bar
        /// </summary>
        public int InternalTop
        {
            set
            {
                // Assigns only on change, so layout passes that repeat the same value leave the
                // control untouched. The other Internal setters follow the same rule.
                if (Top != value)
                    Top = value;
            }
        }

        /// <summary>
        /// Property of ManagedVScrollBar class,for setting the
        /// Left of the scroll bar
        /// </summary>
        public int InternalLeft 
        {
            set 
            {
                if (value != Left)
                    Left = value;
            }
        }

        /// <summary>
        /// Property of ManagedVScrollBar class,for getting and setting the
        /// width of the scroll bar
        /// </summary>
        public int InternalWidth 
        {
            get 
            {
                // A hidden bar reports zero width, so callers can subtract it from the client area
                // without checking Visible first.
                if (!Visible)
                    return 0;
                return Width;
            }
            set 
            {
                if (Width != value)
                    Width = value;
            }
        }

        /// <summary>
        /// Property of ManagedVScrollBar class,for getting and setting the
        /// height of the scroll bar
        /// </summary>
        public int InternalHeight 
        {
            get 
            {
                // A hidden bar reports zero height, so layout code can use the value directly.
                if (!Visible)
                    return 0;
                return Height;
            }
            set 
            {
                if (Height != value)
                    Height = value;
            }
        }

        /// <summary>
        /// Property of ManagedVScrollBar class,for setting the
        /// visibility of the scroll bar
        /// </summary>
        public bool InternalVisible 
        {
            set 
            {
                if (Visible != value)
                    Visible = value;
            }
        }

        /// <summary>
        /// Property of ManagedVScrollBar class,for setting the
        /// SmallChange of the scroll bar
        /// </summary>
        public int InternalSmallChange 
        {
            set 
            {
                if (SmallChange != value)
                    SmallChange = value;
            }
        }

        /// <summary>
        /// Property of ManagedVScrollBar class,for setting the
        /// LargeChange of the scroll bar
        /// </summary>
        public int InternalLargeChange 
        {
            set 
            {
                if (LargeChange != value)
                    LargeChange = value;
            }
        }

        /// <summary>
        /// Property of ManagedVScrollBar class,for setting the
        /// Maximum of the scroll bar
        /// </summary>
        public int InternalMaximum 
        {
            set 
            {
                // The highest Value a user can scroll to is Maximum - LargeChange + 1. For
                // example, Maximum 99 with LargeChange 10 stops at 90.
                if (Maximum != value)
                    Maximum = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Class ManagedHScrollBar which inherits the HScrollBar and set the
    /// Top,Left,width,height internally
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "The class is instantiated in the Designer.cs file.")]
    public class ManagedHScrollBar : HScrollBar
    {
        #region Constructors/Destructors
        /// <summary>
        /// constructor of the class
        /// </summary>
        public ManagedHScrollBar()
        {
            // Same focus rule as the vertical bar: no tab stop, and focus is passed straight to
            // the parent.
            TabStop = false;

            //Register for focus setting event
            GotFocus += ReflectFocus;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Method to sets the focus to the parent control
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public void ReflectFocus(object source, System.EventArgs e)
        {
            Parent.Focus();
        }

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Windows.Forms.ScrollBar", Justification = "No results needed.")]
        void InitializeComponent()
        {
            SuspendLayout();
            ResumeLayout(false);
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Property of ManagedHScrollBar class,for setting the
        /// top of the scroll bar
        /// </summary>
        public int InternalTop 
        {
            set 
            {
                if (Top != value)
                    Top = value;
            }
        }

        /// <summary>
        /// Property of ManagedHScrollBar class,for setting the
        /// Left of the scroll bar
        /// </summary>
        public int InternalLeft 
        {
            set 
            {
                if (value != Left)
                    Left = value;
            }
        }

        /// <summary>
        /// Property of ManagedHScrollBar class,for getting and setting the
        /// width of the scroll bar
        /// </summary>
        public int InternalWidth 
        {
            get 
            {
                // Zero when hidden, so a hidden bar takes up no room in layout arithmetic.
                if (!Visible)
                    return 0;
                return Width;
            }
            set
            {
                if (Width != value)
                    Width = value;
            }
        }

        /// <summary>
        /// Property of ManagedHScrollBar class,for getting and setting the
        /// height of the scroll bar
        /// </summary>
        public int InternalHeight 
        {
            get 
            {
                if (!Visible)
                    return 0;
                return Height;
            }
            set 
            {
                if (Height != value)
                    Height = value;
            }
        }

        /// <summary>
        /// Property of ManagedHScrollBar class,for setting the
        /// visibility of the scroll bar
        /// </summary>
        public bool InternalVisible 
        {
            set 
            {
                if (Visible != value)
                    Visible = value;
            }
        }

        /// <summary>
        /// Property of ManagedHScrollBar class,for setting the
        /// SmallChange of the scroll bar
        /// </summary>
        public int InternalSmallChange 
        {
            set 
            {
                if (SmallChange != value)
                    SmallChange = value;
            }
        }

        /// <summary>
        /// Property of ManagedHScrollBar class,for setting the
        /// LargeChange of the scroll bar
        /// </summary>
        public int InternalLargeChange 
        {
            set 
            {
                if (LargeChange != value)
                    LargeChange = value;
            }
        }

        /// <summary>
        /// Property of ManagedHScrollBar class,for setting the
        /// Maximum of the scroll bar
        /// </summary>
        public int InternalMaximum 
        {
            set 
            {
                if (Maximum != value)
                    Maximum = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Native rectangle structure with explicit field layout
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct RECT
    {
        #region Private Members
        /// <summary>
        /// The explicit offsets fix the native order left, top, right, bottom at 0, 4, 8 and 12.
        /// This holds whatever order the fields are declared in, so the offsets must not be
        /// changed.
        /// </summary>
        [FieldOffset(0)]
        private int m_Left;
        [FieldOffset(8)]
        private int m_Right;
        [FieldOffset(4)]
        private int m_Top;
        [FieldOffset(12)]
        private int m_Bottom;
        #endregion

        #region Public Properties
        /// <summary>
        /// Get the left edge
        /// </summary>
        public int Left
        {
            get { return m_Left; }
        }

        /// <summary>
        /// Get the top edge
        /// </summary>
        public int Top
        {
            get { return m_Top; }
        }

        /// <summary>
        /// Get the right edge
        /// </summary>
        public int Right
        {
            get { return m_Right; }
        }

        /// <summary>
        /// Get the bottom edge
        /// </summary>
        public int Bottom
        {
            get { return m_Bottom; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Stores edges, not a size. Right and bottom are coordinates, not width and height.
        /// </summary>
        public RECT(int left, int top, int right, int bottom)
        {
            m_Left = left;
            m_Top = top;
            m_Right = right;
            m_Bottom = bottom;
        }

        /// <summary>
        /// Copies the edges of the rectangle. Right is X + Width and Bottom is Y + Height, so (10,
        /// 20, 30, 40) gives right 40 and bottom 60.
        /// </summary>
        public RECT(System.Drawing.Rectangle rect)
        {
            m_Left = rect.Left;
            m_Top = rect.Top;
            m_Right = rect.Right;
            m_Bottom = rect.Bottom;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Converts the structure to a rectangle
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Rectangle ToRectangle()
        {
            return System.Drawing.Rectangle.FromLTRB(Left, Top, Right, Bottom);
        }
        #endregion
    }
}
