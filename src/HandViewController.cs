/*
 * Holds the player's card hand panel, reports the world positions of its common and special slots,
 * and shrinks the layout on iPad at start.
 */
using UnityEngine;
using MEC;
using GALSAREN;
using UnityEngine.UI;

public class HandViewController : MonoBehaviour {
	public TransitionObserver panel;
	public GridLayoutGroup cardsLayout;
	public RectTransform background;
	public RectTransform[] commonSlots;
	public RectTransform[] specialSlots;

	#region MonoBehaviour methods

	void Start()
	{
		if (DeviceUtils.IsIpad())
		{
			SetToTabletMode();
		}
	}

	#endregion

	#region Public methods

	public void Open(Match match)
	{
		panel.Open();
	}

	public void Close()
	{
		panel.Close();
	}

	/// <summary>
	/// Returns the slot's world position; an index outside the array throws.
	/// </summary>
	public Vector3 GetPositionForCommonSlot(int slot)
	{
		return commonSlots[slot].position;
	}

	public Vector3 GetPositionForSpecialSlot(int slot)
	{
		return specialSlots[slot].position;
	}

	#endregion

	#region Internal methods

	/// <summary>
	/// Shrinks the panel and grid cells to 44 by 64 and resizes the match card templates to the
	/// same size, so new cards fit the smaller cells.
	/// </summary>
	private void SetToTabletMode()
	{
		panel.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(0,120);
		background.sizeDelta = new Vector2(460,0);
		cardsLayout.constraintCount = 100;
		cardsLayout.cellSize = new Vector2(44,64);
		foreach (var specialSlot in specialSlots)
		{
			// Moves special slots to the end of the sibling order, so the grid lays them out after
			// the common slots.
			specialSlot.SetAsLastSibling();
		}
		(Singleton<MatchViewController>.Instance.commonCardTemplate.transform as RectTransform).sizeDelta = new Vector2(44,64);
		(Singleton<MatchViewController>.Instance.specialCardTemplate.transform as RectTransform).sizeDelta = new Vector2(44,64);
	}

	#endregion
}
