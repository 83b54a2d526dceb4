using System.Drawing;

namespace BarInterface
{
	/// <summary>
	/// A group within a section: a line with its title, then its items top to bottom.
	/// </summary>
	public abstract class Group : TitledStack
	{
		private Section section;

		public Group() : base( 16, SystemColors.ControlDark )
		{
		}

		/// <summary>
		/// The section this group belongs to.
		/// </summary>
		public Section Section
		{
			get { return section; }
			set { section = value; }
		}

		public void AddItem( Item item )
		{
			AddChild( item );
		}

		public void RemoveItem( Item item )
		{
			RemoveChild( item );
		}
	}
}
