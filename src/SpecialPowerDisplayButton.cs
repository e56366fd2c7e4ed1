/*
 * Base display for a special power button: it writes the fill amount, the fill colour, the symbol
 * sprite and the count text into the assigned NGUI sprites and label.
 */
using UnityEngine;

public class SpecialPowerDisplayButton : MonoBehaviour
{
	public UISprite spriteFill;

	public UISprite spriteSymbol;

	public UILabel slotCountLabel;
	public bool fullAlpha = true;

	public void SetFill(float x)
	{
		spriteFill.fillAmount = x;
	}

	public void SetFillColor(Color c)
	{
		// With fullAlpha set, the colour is drawn fully opaque whatever alpha it carries.
		if (fullAlpha) {
			c.a = 1f;
		}
		spriteFill.color = c;
	}

	public void SetSymbolSprite(string name)
	{
		spriteSymbol.spriteName = name;
		spriteSymbol.MakePixelPerfect();
	}

	public void SetSpecialSkill(SpecialSkillInfo skillInfo)
	{
		SetFillColor(skillInfo.color);
		SetSymbolSprite(skillInfo.skillSymbolName);
	}

	public void SetSlotCount(string countText){
		slotCountLabel.text = countText;
	}

	public void showCounter(bool show){
		// Hides the count by zeroing the label alpha; the label object stays active.
		slotCountLabel.alpha = show ? 1f :0f;		
	}
}
