using UnityEngine;

namespace SelviTor.Client
{
    /// <summary>
    /// Custom PropertyAttribute to be used as a flag:
    /// 	[EnumFlag] public Options options;
    /// </summary>
    public sealed class EnumFlagAttribute : PropertyAttribute
    {
        /// <summary>
        /// Optional display name for the enum field; stays null when the parameterless constructor
        /// is used.
        /// </summary>
        public string enumName;

        public EnumFlagAttribute() { }
        public EnumFlagAttribute(string name)
        {
            enumName = name;
        }
    }
}
