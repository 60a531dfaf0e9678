using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
	/// <summary>
	///   This GUI class is a row in a window that is used for creating performance tables.
	///
	///		It contains three GUIComponentText boxes which can be dynamically updated.
	/// </summary>



	public class GUIComponentPerfTimer : GUIComponent
	{
	//Variable Declarations
	public string m_timerName;
	public GUIComponentText	m_name;
	public GUIComponentText m_average;
	public GUIComponentText	m_worst;



	/// <summary>
	///   Constructs a GUIComponentPerfTimer 
	/// </summary>
	/// <param name="location"> Vector2 location of this GUIComponent.</param>
	public GUIComponentPerfTimer(Vector2 location) : base(location)
	{
		// The three text rows are stacked 24 units apart starting at this component's own
		// location, so name, average and worst read top to bottom.
		Vector2 offset = m_location;

		m_name = new GUIComponentText(offset);
		m_name.setTextColor(Color.Black);
		
		offset.Y += 24;
		
		m_average = new GUIComponentText(offset);
		m_average.setTextColor(Color.Black);

		offset.Y += 24;

		m_worst = new GUIComponentText(offset);
		m_worst.setTextColor(Color.Black);
	}

	
	public override void Update(GameTime gameTime)
	{
	}

	




	/// <summary>
	///   Sets the name of the timer this row belongs to.
	/// </summary>
	public void setTimer(string name)
	{
		m_timerName = name;
	}



	/// <summary>
	/// Only the three child texts are drawn; this row adds no background or frame of its own.
	/// </summary>
	public override void Draw(SpriteBatch spriteBatch)
	{
			m_name.Draw(spriteBatch);
			m_average.Draw(spriteBatch);
			m_worst.Draw(spriteBatch);

	}
	}
}
