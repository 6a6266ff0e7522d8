namespace Belverel.BDC.Studio
{
    /// <summary>
    /// Where an entity sits on the design canvas, saved with the project and matched back to the
    /// entity by name when the project is opened.
    /// </summary>
    public class EntityLocation
    {
        private string _name;
        private int _x;
        private int _y;
        private int _width;
        private int _height;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int X
        {
            get { return _x; }
            set { _x = value; }
        }

        public int Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// For serialize object.
        /// </summary>
        public EntityLocation()
        {
        }

        public EntityLocation(string name, int x, int y, int width, int height)
        {
            Name = name;
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
