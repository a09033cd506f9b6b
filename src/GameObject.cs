/*
 * Base for grid objects that draw scaled, advance per tick and round-trip as text.
 */
using System.Drawing;

namespace Snake
{
	abstract class GameObject
	{
		public abstract void Draw(Point Offset, int Scale, Graphics g);
		public virtual void Tick()
		{ }
		public abstract string Serialize();
		public abstract bool SetSerialize(string data);
	}
}
