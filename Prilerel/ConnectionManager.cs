/*
 * Offers LoadContent, Update and Draw hooks that take a BaseDialog screen, matching a dialog's
 * load-update-draw cycle; all three bodies are empty, so calling them has no effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens.Menu;

public class ConnectionManager
{

	public void LoadContent(BaseDialog screen, float x, float y)
    {
        
    }

    public void Update(BaseDialog screen, Action reload, GameTime gameTime)
    {
    }

    public void Draw(BaseDialog screen, GameTime gameTime)
    {

    }
}
