/*
 * Strongly typed access to the icons embedded in this assembly's GUIResrc resource set. The static
 * ResourceManager is created on first use and cached, and every icon getter goes through it with
 * the optional Culture override. Leaving Culture unset keeps lookups on the calling thread's
 * current UI culture.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using torneTec.BusNavigator.Internal; 

namespace torneTec.BusNavigator.BusMonitoringControl 
{
	/// <summary>
	/// Handles the Resources used by the monitoring control
	/// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "The class is instantiated in the Designer.cs file.")]
	[SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "The class name GUIResrc has been chosen to avoid conflicts with the class GUIResource in the Internal namespace.")]
	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "The file has to contain the generated GUIResrc class. Hence a merge is not possible.")]
	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1649:FileNameMustMatchTypeName", Justification = "The file ResourceHandler has to contain the genearted GUIResrc class. Thus a chage of file name is not possible ")]
	[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "The name nmspc_BusNavigator_torneTec_BusNavigator_BusMonitoringControlsrc has been chosen that way.")]
	[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "In this case the underscore is needed. (Issue with GENERATED Class)")]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	public class GUIResrc
	{
        /// <summary>
        /// Cached manager, null until the ResourceManager getter first runs; after that, every
        /// lookup reuses the same instance.
        /// </summary>
        static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Culture passed to every lookup; when null, ResourceManager falls back to the current
        /// thread's CurrentUICulture.
        /// </summary>
        static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public GUIResrc()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            // Lazy creation means no resource work is done until an icon or the manager itself is
            // first requested.
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // The base name must match the embedded resource's full name in this assembly,
                    // or GetObject fails to locate the resource set.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("torneTec.BusNavigator.BusMonitoringControl.GUIResrc", typeof(GUIResrc).Assembly);
                    resourceMan = temp;
                }
                // Later calls skip the creation branch and return the stored instance.
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            // Setting this affects all later icon lookups of the class, because the field is
            // static.
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon.
        /// </summary>
        public static System.Drawing.Icon ArrowDown
        {
            get
            {
                // Looks up the "ArrowDown" entry for resourceCulture, falling back through parent
                // cultures to the neutral resources.
                object obj = ResourceManager.GetObject("ArrowDown", resourceCulture);
                // A missing entry gives null, which casts to a null Icon; an entry of another type
                // makes the cast throw InvalidCastException.
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon.
        /// </summary>
        public static System.Drawing.Icon ArrowUp
        {
            get
            {
                // Same lookup path as ArrowDown, keyed by "ArrowUp".
                object obj = ResourceManager.GetObject("ArrowUp", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
	}
}
