/*
 * Walks an XML reader node by node and calls a callback for every element, passing the element
 * name, the reader and, in the path overloads, the names of its ancestors. Callbacks return zero
 * to let the walker read the next node, or nonzero once they have moved the reader themselves, for
 * example with ReadOuterXml or ReadElementContentAsString. The string and XmlString overloads open
 * a reader, hand it to the XmlReader overloads and close it afterwards.
 */
using System;
using System.Xml;

namespace Belverel._37Signals.Provider 
{
	public class XmlTreeWalker<T>
	{
        /// <summary>
        /// Element name per depth, overwritten as the walk descends; an element at depth 50 or more
        /// throws IndexOutOfRangeException.
        /// </summary>
        private string[] tree = new String[50];

		public XmlTreeWalker()
		{
		}

        public delegate int WalkCallbackWithPath(T data, string Path, string Name, XmlReader r);
        public delegate int WalkCallback(T data, string Name, XmlReader r);

        public void WalkXml(T data, XmlString xmlString, WalkCallbackWithPath callback)
		{
			XmlReader r = xmlString.GetXmlReader();
			WalkXml(data, r, callback);
			// GetXmlReader returns null for empty XML; the walk returns early and there is
			// no reader to close in that case.
			if (r != null) r.Close();
		}

		public void WalkXml(T data, string fileName, WalkCallbackWithPath callback)
		{
			XmlReader r = new XmlTextReader(fileName);
			WalkXml(data, r, callback);
			r.Close();
		}

        public void WalkXml(T data, XmlString xmlString, WalkCallback callback)
        {
            XmlReader r = xmlString.GetXmlReader();
            WalkXml(data, r, callback);
            if (r != null) r.Close();
        }

        public void WalkXml(T data, string fileName, WalkCallback callback)
        {
            XmlReader r = new XmlTextReader(fileName);
            WalkXml(data, r, callback);
            r.Close();
        }


        public void WalkXml(T data, XmlReader r, WalkCallbackWithPath callback)
		{
			if ( r == null || r.EOF ) 
			{
				return;
			}

			while (true)         
			{
				int callbackResult = 0;

				if(r.NodeType == XmlNodeType.Element)
				{
                    tree[r.Depth] = r.Name;
                 
					if (callback != null )
					{
                        // Joins only the ancestors, not the current element: for person,
                        // phone-numbers, phone-number, the phone-number callback gets
                        // "person\phone-numbers". Entries beyond the current depth are not
                        // included, so names left by earlier siblings do not leak in.
                        string path = String.Join("\\", tree, 0, r.Depth);
                        callbackResult = callback(data, path, r.Name, r);
					}
				}

                // After the final Read the reader is at EOF and the walk ends here.
                if (r.EOF)
                {
                    return;
                }

				// A nonzero result means the callback already moved the reader, so the loop looks
				// at the new current node; a callback must move the reader whenever it returns
				// nonzero, or the same element is handled again without end.
				if (callbackResult == 0)
				{
                    r.Read();
				}
			}
		}

        /// <summary>
        /// Same loop without path tracking; the tree array is not touched.
        /// </summary>
        public void WalkXml(T data, XmlReader r, WalkCallback callback)
        {
            if (r == null || r.EOF)
            {
                return;
            }

            while (true)
            {
                int callbackResult = 0;

                if (r.NodeType == XmlNodeType.Element)
                {
                    if (callback != null)
                    {
                        callbackResult = callback(data, r.Name, r);
                    }
                }

                if (r.EOF)
                {
                    return;
                }

                if (callbackResult == 0)
                {
                    r.Read();
                }
            }
        }
	}
}
