/*
 * Splits one 0–1 fill across four sprites in order: 0.6 becomes 2.4, so quarters one and two are
 * full, three is 0.4 filled and four is empty.
 */
using UnityEngine;

[System.Serializable]
public class FilledQuarterCircle
{
	public UISprite quarter1;
	public UISprite quarter2;
	public UISprite quarter3;
	public UISprite quarter4;

	public void Fill(float amount)
	{
		amount *= 4;

		quarter1.fillAmount = Mathf.Clamp01(amount);
		quarter2.fillAmount = Mathf.Clamp01(amount - 1);
		quarter3.fillAmount = Mathf.Clamp01(amount - 2);
		quarter4.fillAmount = Mathf.Clamp01(amount - 3);
	}
}
