using System;
using System.Windows.Forms;

namespace TransparentTaskBarTool
{
    /// <summary>
    /// AttributeUsage limits this attribute to classes. Name and Style come only from the
    /// two-argument constructor, and HelpText only as a named argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BandObjectAttribute : Attribute
    {
        /// <summary>
        /// Member: style, attribute constructor
        /// </summary>
        public BandObjectStyle Style;

        /// <summary>
        /// Member: name of diskband, attribute constructor
        /// </summary>
        public string Name;

        /// <summary>
        /// Member: help text, set with HelpText property of attribute
        /// </summary>
        public string HelpText;

        /// <summary>
        /// parameterless constructor
        /// </summary>
        public BandObjectAttribute()
        {
        }
        #region Constructors & Destructors
        /// <summary>
        /// BandObject attribute constructor.  BandObject's Type attribute
        /// </summary>
        /// <param name="name">name of toolband</param>
        /// <param name="style">style of toolband</param>
        public BandObjectAttribute(string name, BandObjectStyle style)
        {
            Name = name;
            Style = style;
        }
        #endregion
    }
}
