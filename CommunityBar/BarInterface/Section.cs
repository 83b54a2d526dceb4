using System.Drawing;

namespace BarInterface
{
	/// <summary>
	/// A section of the bar: a header with its title, then its groups top to bottom.
	/// </summary>
	public abstract class Section : TitledStack
	{
		public Section() : base( 18, SystemColors.ControlDarkDark )
		{
			titleLabel.ForeColor = Color.White;
		}

		public void AddGroup( Group group )
		{
			AddChild( group );
		}

		public void RemoveGroup( Group group )
		{
			RemoveChild( group );
		}
	}
}
