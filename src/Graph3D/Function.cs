using System.Xml.Serialization;

namespace Graph3D
{
    /// <summary>
    /// The text of one formula, as it is stored.
    /// </summary>
    public class Function
    {
        public Function()
        {
        }

        public Function(string text)
        {
            this.Text = text;
        }

        [XmlText]
        public string Text { get; set; }

        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(this.Text);
        }
    }
}
