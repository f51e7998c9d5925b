/*
 * Base for list rows that hold one data item of type T. Awake caches the list item container.
 * Start wires the selector button to SelectRow by name and clears the highlight. SelectRow walks
 * every item of the scroll list, highlights only this row, then raises RowSelected with the data
 * and RowSelectedEx with the row. SetRowIndex alternates dark and light backgrounds by parity.
 */
using System;
using UnityEngine;

public abstract class RowBase<T> : BaseScript, ISelectableRow
{
	public SpriteRoot DarkBackground;
	public SpriteRoot LightBackground;
	public SpriteRoot Highlight;
	public UIButton Selector;
    
    public T Data;

    protected UIListItemContainer _container;

    private int _rowIndex;

    /// <summary>
    /// The empty delegates let both events be raised without a null check even when nothing has
    /// subscribed.
    /// </summary>
    public event Action<T> RowSelected = delegate { };

    public event Action<ISelectableRow> RowSelectedEx = delegate { };

    public abstract void Load(T obj);

	public virtual void Awake()
	{
		_container = GetComponent<UIListItemContainer>();
	}

	public virtual void Start()
	{
		if(Selector!=null)
		{
			// The button reaches the private SelectRow through this method name string.
			Selector.scriptWithMethodToInvoke = this;
			Selector.methodToInvoke = "SelectRow";
		}

		SetSelected(false);
	}

	public virtual void SetSelected(bool selected)
	{
		if(Highlight!=null)
		{
			Highlight.gameObject.SetActive(selected);
		}
	}

    public void SetRowIndex(int index)
    {
        _rowIndex = index;

		if(DarkBackground!=null)
		{
        	// Even indices show the dark background and odd ones the light one: row 3 shows light.
        	// A negative odd index gives -1 from %, so it shows neither.
        	DarkBackground.gameObject.SetActive(index%2 == 0);
		}

		if(LightBackground!=null)
		{
			LightBackground.gameObject.SetActive(index%2 == 1);
		}
    }

    public int GetRowIndex()
    {
        return _rowIndex;
    }

    protected void ShowHideActionButton(GameObject button, bool visible)
    {
        // Tweens only when the visible state actually changes, so a call matching the current
        // state does nothing.
        if (button.activeSelf && !visible)
        {
            // Hide
            HideActionButtonCo(button);
        }
        else if (!button.activeSelf && visible)
        {
            // Show
            ShowActionButtonCo(button);
        }
    }

    protected void ShowActionButtonCo(GameObject button)
    {
        button.SetActive(true);
        // Starting from zero scale lets the elastic ease grow the button to full size over 0.5 s.
        button.transform.localScale = Vector3.zero;
        TweenUtils.ScaleTo(button, Vector3.one, 0.5f, iTween.EaseType.easeOutElastic);    
    }

    private void HideActionButtonCo(GameObject button)
    {
        // The button stays active during the 0.125 s shrink and is deactivated only in the
        // completion callback.
        TweenUtils.ScaleTo(button, Vector3.zero, 0.125f, iTween.EaseType.linear, (object o) =>
        {
            button.SetActive(false);
        });
    }

    void SelectRow()
    {
        var list = _container.GetScrollList();
        for (int i = 0; i < list.Count; i++)
        {
            var item = list.GetItem(i);
            // List items without an ISelectableRow component are skipped.
            var row = (ISelectableRow)item.gameObject.GetComponent(typeof(ISelectableRow));
            if (row != null)
            {
                // Reference comparison: only this row is set selected, and every other row is
                // cleared.
                row.SetSelected(((object)row) == this);
            }
        }

        RowSelected(Data);
        RowSelectedEx(this);
    }
}
