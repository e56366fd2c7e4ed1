/*
 * Shows the level popup on the map. Show activates the panel for the level type, fills the name
 * and the preview scene, then places the popup next to the level's world point. ShowInBestPosition
 * clamps it horizontally and puts it above or below the icon. When neither fits, it moves the map
 * camera and reveals the popup once that move ends. Reveal and Hide play the UITweeners forward or
 * backward. Awake computes the static screen values that the NGUI conversion uses.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class MapDialog : MonoBehaviour
{
	public GameObject mapDialogPreviewPrefab;
	public Transform mapDialogPreviewLocator;
	public Transform arrow;
	public UILabel levelNameLabel;
	public UISprite container;
	public UISprite titleColor;
	public MapEndlessLevelPanel endlessLevelPanel;
	public MapStuntLevelPanel stuntLevelPanel;
	public MapRaceLevelPanel raceLevelPanel;

	protected MapDialogPreview mapDialogPreviewInstance;

	private UITweener[] showTweeners;
	private Vector3 lastPosition;
	/// <summary>
	/// The x value is horizontal margin in NGUI units. The y value is vertical margin, also used to
	/// test whether the panel fits above or below.
	/// </summary>
	private readonly Vector2 padding = new Vector2(10, 40);
	/// <summary>
	/// Shared by all instances and set from the screen size in each Awake.
	/// </summary>
	private static float pixelSizeAdjustment;
	private static Vector2 halfScreen;

	public bool IsHidden { get; private set; }

	/// <summary>
	/// Creates the single preview instance under its locator with a reset local transform. Show
	/// fills it in later.
	/// </summary>
	private void Awake()
	{
		halfScreen = new Vector2(Screen.width, Screen.height) * .5f;
		pixelSizeAdjustment = GetComponent<UIPanel>().root.GetPixelSizeAdjustment(Mathf.RoundToInt(halfScreen.y * 2));
		showTweeners = GetComponents<UITweener>();
		var tempMapDialogPreview = Instantiate(mapDialogPreviewPrefab) as GameObject;
		tempMapDialogPreview.transform.parent = mapDialogPreviewLocator;
		tempMapDialogPreview.transform.localPosition = Vector3.zero;
		tempMapDialogPreview.transform.localScale = Vector3.one;
		tempMapDialogPreview.transform.localRotation = Quaternion.identity;
		tempMapDialogPreview.SetActive(true);

		mapDialogPreviewInstance = tempMapDialogPreview.GetComponent<MapDialogPreview>();
	}

	public void Show(Vector3 worldPosition, LevelIdentifier levelIdentifier, Color panelColor,
					 MapData.MapLocationPreviewParameters previewParameters, LevelUnlockRequirements unlockRequirements)
	{
		lastPosition = worldPosition;
		// For an unknown level type, EnablePanel returns null.
		var panel = EnablePanel(levelIdentifier.levelType);

		IsHidden = false;
		titleColor.color = panelColor;

		levelNameLabel.GetComponent<TextHandler>().Key = Language.GetLevelName(levelIdentifier);
		panel.UpdatePanel(this, levelIdentifier, unlockRequirements, mapDialogPreviewInstance);
		UpdatePreview(previewParameters, levelIdentifier.levelType);
		ShowInBestPosition();
	}

	private MapLevelPanel EnablePanel(LevelType levelType)
	{
		switch (levelType)
		{
			case LevelType.Endless:
				endlessLevelPanel.gameObject.SetActive(true);
				stuntLevelPanel.gameObject.SetActive(false);
				raceLevelPanel.gameObject.SetActive(false);
				return endlessLevelPanel;
			case LevelType.Stunt:
				endlessLevelPanel.gameObject.SetActive(false);
				stuntLevelPanel.gameObject.SetActive(true);
				raceLevelPanel.gameObject.SetActive(false);
				return stuntLevelPanel;
			case LevelType.Racing:
				endlessLevelPanel.gameObject.SetActive(false);
				stuntLevelPanel.gameObject.SetActive(false);
				raceLevelPanel.gameObject.SetActive(true);
				return raceLevelPanel;
			default:
				return null;
		}
	}

	/// <summary>
	/// Activates only the background and gradient whose index matches the parameters. Birds appear
	/// only for racing levels.
	/// </summary>
	private void UpdatePreview(MapData.MapLocationPreviewParameters previewParameters, LevelType levelType)
	{
		SetupItem(0, previewParameters.item1);
		SetupItem(1, previewParameters.item2);
		SetupItem(2, previewParameters.item3);
		SetupItem(3, previewParameters.item4);

		for (int i = 0; i < mapDialogPreviewInstance.previewBackgrounds.Count; i++)
		{
			var background = mapDialogPreviewInstance.previewBackgrounds[i];
			background.gameObject.SetActive(i == previewParameters.background);
		}

		mapDialogPreviewInstance.previewWind.gameObject.SetActive(previewParameters.wind);
		mapDialogPreviewInstance.previewBirds.gameObject.SetActive(levelType == LevelType.Racing);

		for (int i = 0; i < mapDialogPreviewInstance.previewGradients.Count; i++)
		{
			var gradient = mapDialogPreviewInstance.previewGradients[i];
			gradient.gameObject.SetActive(i == previewParameters.gradient);
		}
	}

	/// <summary>
	/// Activates only the child whose GameObject name equals the enum value's name.
	/// </summary>
	private void SetupItem(int index, MapData.PreviewItemType itemType)
	{
		var previewItem = mapDialogPreviewInstance.previewItems[index];
		var itemName = itemType.ToString();

		for (int i = 0; i < previewItem.items.Count; i++)
		{
			var item = previewItem.items[i];
			item.gameObject.SetActive(item.name == itemName);
		}
	}

	/// <summary>
	/// Moves the origin to the screen centre and scales to NGUI units. On 1920x1080 with adjustment
	/// 1, (960, 540) becomes (0, 0).
	/// </summary>
	public Vector2 ScreenToNGUIPosition(Vector2 screenPosition)
	{
		return (screenPosition - halfScreen) * pixelSizeAdjustment;
	}

	public void ShowInBestPosition()
	{
		var mapCamera = SingletonManager.StateManager.MenuManager.map3D.mapCamera;
		var nguiPosition = mapCamera.CachedCamera.WorldToScreenPoint(lastPosition);
		var panelPosition = ScreenToNGUIPosition(nguiPosition);

		var panelSize = GetSize() * 0.5f;
		var panelPadding = GetPadding();

		// Maps CurrentZoom from 0.1..1 onto 5..1, giving a larger gap between icon and panel when
		// zoomed in.
		var zoomedPadding = MathUtils.MapClamped(SingletonManager.StateManager.MenuManager.map3D.mapCamera.CurrentZoom, 0.1f, 1, 5, 1);

		var halfScreenSize = halfScreen * pixelSizeAdjustment;
		var finalPanelPosition = panelPosition;
		// The arrow starts at the panel's bottom edge, 5 units in.
		var finalArrowPosition = new Vector3(0, -panelSize.y + 5, 0);
		var arrowAngle = 0f;

		//Strategies for correcting panel position so that is is fully within the screen
		if (panelPosition.x - panelSize.x - panelPadding.x < -halfScreenSize.x)
		{
			// The panel is shifted inside the left edge. The arrow keeps pointing at the icon but
			// stays at least 2 * padding.x from the panel's left side.
			finalPanelPosition.x = -halfScreenSize.x + panelSize.x + panelPadding.x;
			finalArrowPosition.x = Mathf.Max(-panelSize.x + 2 * panelPadding.x, panelPosition.x - finalPanelPosition.x);
		}
		else if (panelPosition.x + panelSize.x + panelPadding.x > halfScreenSize.x)
		{
			finalPanelPosition.x = halfScreenSize.x - panelSize.x - panelPadding.x;
			finalArrowPosition.x = Mathf.Min(panelSize.x - 2 * panelPadding.x, panelPosition.x - finalPanelPosition.x);
		}

		// Uses the full panel height plus double padding to test room above the icon first, then
		// below.
		if (panelPosition.y + 2 * panelSize.y + 2 * panelPadding.y < halfScreenSize.y)
		{
			//Panel will not intersect with the top edge of the screen if we show it above the icon
			finalPanelPosition.y += panelSize.y + panelPadding.y + Mathf.RoundToInt(zoomedPadding * 2);
		}
		else if (panelPosition.y - 2 * panelSize.y - 2 * panelPadding.y > -halfScreenSize.y)
		{
			//Panel will not intersect with the bottom edge of the screen if we show it under the icon
			finalPanelPosition.y -= panelSize.y + panelPadding.y + Mathf.RoundToInt(zoomedPadding * 5);
			// The arrow is flipped to the top edge when the panel sits below the icon.
			finalArrowPosition.y *= -1;
			arrowAngle = 180;
		}
		else
		{
			// If we did not return at this point, then it means that the panel would not be visible
			// in normal conditions. We want to move the camera so that the panel is shown correctly.
			Hide(false); // Hide just for the animation
			// The panel cannot fit above or below, so the camera moves until the icon sits at
			// allowedHeight.
			IsHidden = false; // Remove the hiding mark

			// An icon in the lower half is sent up to +allowedHeight so the panel goes above it,
			// and otherwise down to -allowedHeight.
			var allowedHeight = halfScreenSize.y - 2 * panelSize.y - 2 * panelPadding.y;
			var upside = panelPosition.y < 0;
			var panelCenterSpace = new Vector2(finalPanelPosition.x + finalArrowPosition.x, upside ? allowedHeight : -allowedHeight);
			// The target point is converted from NGUI to screen to viewport space, then to a ray
			// direction. The camera is moved along that ray, at its current height, so the ray
			// passes through the level point.
			var screenSpace = panelCenterSpace / pixelSizeAdjustment + halfScreen;
			var viewportSpace = new Vector2(screenSpace.x / (2 * halfScreen.x), screenSpace.y / (2 * halfScreen.y));
			var desiredCameraRotation = mapCamera.ViewportToCameraDirection(viewportSpace);

			var distance = (mapCamera.transform.position.y - lastPosition.y) / desiredCameraRotation.y;
			var desiredScreenToWorldPosition = lastPosition + desiredCameraRotation * distance;
			var desiredLocalPosition = desiredScreenToWorldPosition - mapCamera.transform.parent.position;

			//Compensating so that the icon stays in the middle of the arrow
			panelCenterSpace.x -= finalArrowPosition.x;

			if (upside)
			{
				panelCenterSpace.y += panelSize.y + panelPadding.y + Mathf.RoundToInt(zoomedPadding * 2);
			}
			else
			{
				panelCenterSpace.y -= panelSize.y + panelPadding.y + Mathf.RoundToInt(zoomedPadding * 5);
				finalArrowPosition.y *= -1;
				arrowAngle = 180;
			}

			// The short move releases the touch, so gestures stay invalid until a new press. The
			// popup appears at the precomputed spot when the move finishes.
			mapCamera.MoveTo(desiredLocalPosition, 0.2f, true, () => Reveal(panelCenterSpace, finalArrowPosition, arrowAngle));
			return;
		}

		Reveal(finalPanelPosition, finalArrowPosition, arrowAngle);
	}

	/// <summary>
	/// The arrow takes the title colour when flipped below the panel and is white otherwise. The
	/// position is rounded to whole units, and each tween restarts from 0.
	/// </summary>
	private void Reveal(Vector2 nguiPosition, Vector2 arrowPosition, float arrowAngle)
	{
		arrow.localRotation = Quaternion.Euler(0, 0, arrowAngle);
		arrow.localPosition = arrowPosition;
		SetArrowColor(arrowAngle > 90 ? titleColor.color : Color.white);

		var finalPanelPosition = new Vector2(Mathf.Round(nguiPosition.x), Mathf.Round(nguiPosition.y));
		transform.localPosition = finalPanelPosition;

		foreach (var tweener in showTweeners)
		{
			tweener.tweenFactor = 0;
			tweener.PlayForward();
		}

		gameObject.SetActive(true);
	}

	private void SetArrowColor(Color newColor)
	{
		var arrowSprite = arrow.GetComponent<UISprite>();
		arrowSprite.color = newColor;
	}

	/// <summary>
	/// Does nothing if already hidden. When animated, the object is deactivated after the longest
	/// tween, unless Show ran in the meantime.
	/// </summary>
	public void Hide(bool animated)
	{
		if (IsHidden)
			return;

		IsHidden = true;

		if (!animated)
		{
			gameObject.SetActive(false);
			return;
		}

		var duration = 0f;
		foreach (var tweener in showTweeners)
		{
			tweener.PlayReverse();
			duration = Mathf.Max(duration, tweener.duration);
		}

		SingletonManager.TimeManager.NotifyAfter(duration, () =>
		{
			if (IsHidden)
				gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// The height is 256 plus 40 per row, for example 376 for 3 rows. An unchanged height skips the
	/// resize and the transform nudge.
	/// </summary>
	public void UpdatePanelDimensions(int numberOfRows)
	{
		var oldHeight = container.height;
		var newHeight = 256 + numberOfRows * 40;
		if (oldHeight == newHeight)
			return;

		container.SetDimensions(container.width, newHeight);
		SingletonManager.TimeManager.StartCoroutine(UpdateTransform());
	}

	private IEnumerator UpdateTransform()
	{
		yield return null;// Needed to workaround unity rendering bug
		container.transform.localPosition += Vector3.right * 0.1f;
		yield return null;// Needed to workaround unity rendering bug
		container.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Returns the full width and height, which callers halve.
	/// </summary>
	private Vector2 GetSize()
	{
		return new Vector2(container.width, container.height);
	}

	private Vector2 GetPadding()
	{
		return padding;
	}

	public string GetPreviewBackgroundSpriteName(int idBackground)
	{
		return mapDialogPreviewInstance.previewBackgrounds[idBackground].gameObject.GetComponent<UISprite>().spriteName;
	}
}
