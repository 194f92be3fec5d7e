using System;
using System.Xml;
using Brareza.Diagnostics.Utility;

namespace Brareza.NS.ItemManagement
{
    /// <summary>
    /// Contains presentation data that formly existed on the Item class.
    /// These are classes with data that should be serialized separately with items.
    /// </summary>
    [Serializable]
    public class ItemPresentationData
    {
        /// <summary>
        /// Gets the URL of the page that hosts the presentation for this server object
        /// </summary>
        public string PresentationUrl
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Gets the URL of the page that hosts the presentation for this server object in debug mode
        /// </summary>
        public string PresentationDebugUrl
        {
            get { return _debugUrl; }
            set { _debugUrl = value; }
        }

        /// <summary>
        /// Gets the default image path of the icon to use for this object (relative to the web root)
        /// </summary>
        public string DefaultImageUrl
        {
            get { return _imageUrl; }
            set { _imageUrl = value; }
        }

        /// <summary>
        /// Gets the expanded image path of the icon to use for this object (relative to the web root)
        /// </summary>
        public string ExpandedImageUrl
        {
            get { return _expandedImageUrl; }
            set { _expandedImageUrl = value; }
        }

        public string GetPresentationUrl(string defaultUrl)
        {
            return StringOps.Choose(_url, defaultUrl);
        }

        /// <summary>
        /// Fallback order is debug URL, then normal URL, then the default.
        /// </summary>
        public string GetPresentationDebugUrl(string defaultUrl)
        {
            string url = StringOps.Choose(_debugUrl, _url);
            return StringOps.Choose(url, defaultUrl);
        }

        public string GetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            switch (treeNodeImage)
            {
                case TreeNodeImage.Expanded:
                    // An expanded node falls back to the default image when no expanded image is
                    // set; every other kind uses the default image.
                    return StringOps.ChooseString(_expandedImageUrl, _imageUrl);
            }
            return _imageUrl;
        }

        public string GetTreeNodeImage(TreeNodeImage treeNodeImage, string defaultImage)
        {
            string image = GetTreeNodeImage(treeNodeImage);
            return StringOps.Choose(image, defaultImage);
        }

        public void OnFromXml(XmlNode itemNode)
        {
            // The node may be the presentation element itself or an item node containing one; if
            // neither is present, the current values stay as they are.
            XmlNode presentation = itemNode.Name != "presentation" ? itemNode.SelectSingleNode("presentation") : itemNode;
            if (presentation == null)
                return;
			_url = XmlHelper.GetAttr(presentation, "url", null);
			_debugUrl = XmlHelper.GetAttr(presentation, "debugUrl", null);
			_imageUrl = XmlHelper.GetAttr(presentation, "defaultImage", null);
			_expandedImageUrl = XmlHelper.GetAttr(presentation, "expandedImage", null);
		}

        public void OnToXml(XmlTextWriter xmlBuilder)
        {
            // A debug URL alone does not cause the element to be written, and null or empty values
            // are left out as attributes.
            if (_url != null || _imageUrl != null || _expandedImageUrl != null)
            {
                xmlBuilder.WriteStartElement("presentation");
                if (!string.IsNullOrEmpty(_url))
                {
                    xmlBuilder.WriteAttributeString("url", _url);
                }
                if (!string.IsNullOrEmpty(_debugUrl))
                {
                    xmlBuilder.WriteAttributeString("debugUrl", _debugUrl);
                }
                if (!string.IsNullOrEmpty(_imageUrl))
                {
                    xmlBuilder.WriteAttributeString("defaultImage", _imageUrl);
                }
                if (!string.IsNullOrEmpty(_expandedImageUrl))
                {
                    xmlBuilder.WriteAttributeString("expandedImage", _expandedImageUrl);
                }
                xmlBuilder.WriteEndElement();
            }
        }

        private string _url;
        private string _debugUrl;
        private string _imageUrl;
        private string _expandedImageUrl;
    }
}
