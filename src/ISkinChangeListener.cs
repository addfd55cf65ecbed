/*
 * Implemented by whatever recolours or re-skins itself when SkinManager changes the current skin.
 */

public interface ISkinChangeListener
{
    void UpdateSkin(Skin skin);
}
