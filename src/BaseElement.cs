/*
 * Supplies do-nothing defaults for IElement, so a subclass overrides only the callbacks it needs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace VelviVex
{
    public abstract class BaseElement : IElement
    {
        #region IElement Members

        public virtual void Start(XmlHelper helper)
        {
        }

        public virtual Dictionary<string, Type> ChildTypes
        {
            // Returns a new empty dictionary on each call, so a caller changing it affects no
            // other element.
            get { return new Dictionary<string, Type>(); }
        }

        public virtual void End(IElement[] children, string content)
        {
        }

        #endregion
    }
}
