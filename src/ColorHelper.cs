/*
 * Sorts colors into six groups by which RGB channels exceed 0.5 and maps each group to a pure
 * Unity color. It also exposes the ColorManager singleton's palette as static properties, where
 * the alternate player and enemy colors pick one of the two coin colors by group.
 */
using UnityEngine;

public static class ColorHelper {

	public static ColorGroup GetColorGroup(this Color color) {
		float r = color.r;
		float g = color.g;
		float b = color.b;

		// Pairs are tested before single channels, so white (1,1,1) is Yellow, and a color with no
		// channel above 0.5, such as mid gray, falls through to Blue.
		if (r > 0.5f && g > 0.5f) {
			return ColorGroup.Yellow;
		}
		else if (r > 0.5f && b > 0.5f) {
			return ColorGroup.Magenta;
		}
		else if (b > 0.5f && g > 0.5f) {
			return ColorGroup.Turquoise;
		}
		else if (r > 0.5f) {
			return ColorGroup.Red;
		}
		else if (g > 0.5f) {
			return ColorGroup.Green;
		}
		else {
			return ColorGroup.Blue;
		}
	}

	public static Color PrimaryColor(this Color color) {
		ColorGroup group = GetColorGroup(color);
		switch (group) {
			case ColorGroup.Yellow:
				return Color.yellow;
			case ColorGroup.Magenta:
				return Color.magenta;
			case ColorGroup.Turquoise:
				return Color.cyan;
			case ColorGroup.Red:
				return Color.red;
			case ColorGroup.Green:
				return Color.green;
			case ColorGroup.Blue:
			default:
				return Color.blue;
		}
	}

	public static Color ForegroundColor {
		get {
			return ColorManager.Instance.foregroundColor;
		}
	}

	public static Color BackgroundColor {
		get {
			return ColorManager.Instance.backgroundColor;
		}
	}

	public static Color CoinColor {
		get {
			return ColorManager.Instance.coinColor;
		}
	}

	public static Color AlternateCoinColor {
		get {
			return ColorManager.Instance.alternateCoinColor;
		}
	}

	public static Color PlayerColor {
		get {
			return ColorManager.Instance.PlayerColor;
		}
	}

	public static Color EnemyColor {
		get {
			return ColorManager.Instance.enemyColor;
		}
	}

	public static Color AlternatePlayerColor {
		get {
			Color playerColor = ColorManager.Instance.PlayerColor;
			ColorGroup playerColorGroup = playerColor.GetColorGroup();
			// Yellow and Magenta get the alternate coin color and any other group the normal one;
			// e.g. (0.9, 0.2, 0.7) is Magenta and gets AlternateCoinColor.
			return playerColorGroup == ColorGroup.Yellow || playerColorGroup == ColorGroup.Magenta ? AlternateCoinColor : CoinColor;
		}
	}

	public static Color AlternateEnemyColor {
		get {
			Color enemyColor = ColorManager.Instance.enemyColor;
			ColorGroup enemyColorGroup = enemyColor.GetColorGroup();
			return enemyColorGroup == ColorGroup.Yellow || enemyColorGroup == ColorGroup.Magenta ? AlternateCoinColor : CoinColor;
		}
	}
}
