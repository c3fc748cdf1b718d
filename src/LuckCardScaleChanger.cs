/*
 * Once in Start and again every LateUpdate, sets a uniform scale from scaleCurve based on how far
 * the object sits horizontally from the carousel, measured in screen heights.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scales this object according to its horizontal distance from the carousel.
/// </summary>
public class LuckCardScaleChanger : MonoBehaviour {
	public float minScaleDistance;
	public RectTransform carouselRectTransform;
	public AnimationCurve scaleCurve = AnimationCurve.Linear(1, 1, 0, 0);
	
	private RectTransform thisTransform;
	/// <summary>
	/// Copies of the two x positions, rewritten on each scale pass; nothing here reads them back.
	/// </summary>
	public float posX;
	public float carouselPosX;

	void Start()
	{
		thisTransform = this.GetComponent<RectTransform>();
		CalculateScale();
	}

	/// <summary>
	/// LateUpdate runs after every Update in the frame, so any movement done in Update is already
	/// applied.
	/// </summary>
	void LateUpdate()
	{
		CalculateScale();
	}

	void CalculateScale()
	{
		posX = thisTransform.position.x;
		carouselPosX = carouselRectTransform.position.x;
		// Measuring in screen heights keeps the result independent of resolution. For example, 200
		// px apart on a 1000 px tall screen gives 0.2; with minScaleDistance 0.4 that becomes
		// scaleT 0.5, which is then read from scaleCurve.
		float dist = Mathf.Abs((thisTransform.position.x - carouselRectTransform.position.x)/Screen.height);
		float scaleT = Mathf.Clamp01(dist / minScaleDistance);
		float scale = scaleCurve.Evaluate(scaleT);
		thisTransform.localScale = new Vector3(scale, scale, scale);
	}
}
