/*
 * Holds a scroll list and its buttons, and on Awake sets that list to vertical with one element
 * per button.
 */
using System.Collections.Generic;
using UnityEngine;

public class Content : MonoBehaviour
{
    [SerializeField] private ScrollList _scrollList;
    [SerializeField] private List<ContentButtons> buttons;

    public ScrollList ScrollList { get { return _scrollList; } }

    public List<ContentButtons> Buttons { get { return buttons; } } 
    private void Awake()
    {
        _scrollList.SetListVariables(ScrollListAxis.Vertical, buttons.Count);
    }

}
