/*
 * Runs a settings menu whose open pages form a stack in _menuContent, with the last entry being
 * the active page. Escape opens the panel, pops the top page, or closes the panel once only the
 * root page is left. OpenContent pushes a new page. Each frame while the menu is open, Update
 * blinks the selected button, moves the selection with the arrow keys, fires the selected button
 * on Return, and scrolls both lists so they follow the selection.
 */
using System.Collections.Generic;
using UnityEngine;

public class SettingsMenu : MonoBehaviour
{
    [SerializeField]
    private float _blinkerSpeed = 8.0f;

    [SerializeField]
    private GameObject _settingsPanel;
    [SerializeField]
    private ColorTinter _settingsInfo;

    [SerializeField]
    private List<Content> _menuContent;

    [SerializeField]
    private ScrollList _scrollList;

    [SerializeField]
    private Color _blinkerColor;

    private bool _settingsOpen;
    /// <summary>
    /// Index into the active page's Buttons. It is reset to 0 whenever a page is pushed or popped
    /// or the panel opens.
    /// </summary>
    private int _buttonIndex;
    private int _currentMenuContent;

    private void Update()
    {
        // Recomputed every frame, so a push or pop made by OpenContent or Escape takes effect on
        // the next Update.
        _currentMenuContent = _menuContent.Count - 1;

        if(_settingsOpen)
        {
            // The sine gives a value from -1 to 1, so the tint amount oscillates and the selected
            // button blinks at _blinkerSpeed radians per second.
            _menuContent[_currentMenuContent].Buttons[_buttonIndex].ColorTinter
                .Tint(_blinkerColor, Mathf.Sin(Time.time * _blinkerSpeed));

            if(Input.GetKeyDown(KeyCode.DownArrow))
            {
                // Untint before the index moves so the previously selected button does not stay
                // frozen mid-blink.
                ResetButtonTint();
                _buttonIndex++;
            }
            else if(Input.GetKeyDown(KeyCode.UpArrow))
            {
                ResetButtonTint();
                _buttonIndex--;
            }
            // Clamped after the move, so with 3 buttons at index 2, Down gives 3, which is clamped
            // back to 2.
            _buttonIndex = Mathf.Clamp(_buttonIndex, 0,
                _menuContent[_currentMenuContent].Buttons.Count - 1);

            if(Input.GetKeyDown(KeyCode.Return))
            {
                _menuContent[_currentMenuContent].Buttons[_buttonIndex].DoOnClickEvent();
            }

            // The outer list follows how deep the page stack is, and the page's own list follows
            // the selected button.
            _scrollList.ScrollToElement_Update(_currentMenuContent,
                _menuContent.Count);
            _menuContent[_currentMenuContent].ScrollList
                .ScrollToElement_Update(_buttonIndex);
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Escape();
        }

    }

    private void ResetButtonTint()
    {
        _menuContent[_currentMenuContent].Buttons[_buttonIndex].ColorTinter.UnTint();
    }

    public void OpenContent(Content content)
    {
        // _currentMenuContent still points at the old page here, so this untints that page's
        // selection before the new page is pushed.
        ResetButtonTint();

        content.gameObject.SetActive(true);
        _menuContent.Add(content);

        _buttonIndex = 0;
    }

    public void Escape()
    {
        if(!_settingsOpen)
        {
            _settingsPanel.SetActive(true);
            _settingsInfo.Tint();
            _settingsOpen = true;
            _buttonIndex = 0;
        }
        else if(_settingsOpen && _menuContent.Count == 1)
        {
            // Only the root page is left, so the panel closes instead of popping it.
            ResetButtonTint();
            _settingsPanel.SetActive(false);
            _settingsInfo.UnTint();
            _settingsOpen = false;
        }
        else if(_settingsOpen && _menuContent.Count > 1)
        {
            ResetButtonTint();
            _buttonIndex = 0;


            // Hides and pops the top page, which leaves the previous page active with its first
            // button selected.
            _menuContent[_currentMenuContent].gameObject.SetActive(false);
            _menuContent.RemoveAt(_currentMenuContent);
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
