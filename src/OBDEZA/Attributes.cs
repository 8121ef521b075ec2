using System;

namespace OBDEZA
{
    /// <summary>
    /// The script execution order the editor gives a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptOrderAttribute : Attribute
    {
        public readonly int order;

        public ScriptOrderAttribute(int order)
        {
            this.order = order;
        }
    }

    /// <summary>
    /// A tag the editor adds to the project for a class that uses it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AddTagAttribute : Attribute
    {
        public readonly string tag;

        public AddTagAttribute(string tag)
        {
            this.tag = tag;
        }
    }
}
