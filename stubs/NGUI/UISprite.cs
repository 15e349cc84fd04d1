// Replacement of NGUI's UISprite: a widget that draws a sprite of an atlas; the game only reads its pivot.
public class UISprite : UIWidget
{
}
