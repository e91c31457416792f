/*
 * Simulates players for testing. It holds NoOfTesters PlayTester objects and ticks their click
 * timers every frame. On each game state change it arms every timer with a random delay, so each
 * tester later sends one left click. Disabling the component raises PlayTestersDisabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PlayTestManager : MonoBehaviour
{
    public int NoOfTesters;
    private List<PlayTester> _playTesters;
    public static event Action PlayTestersDisabled;

    private void OnEnable()
    {
        GameManager.OnStateChange += OnGamestateChanged;
    }

    private void OnDisable()
    {
        GameManager.OnStateChange -= OnGamestateChanged;
        PlayTestersDisabled?.Invoke();
    }

    private void Start()
    {
        // Builds the list before the first Update iterates it.
        RefreshTestPlayers();
    }

    private void Update()
    {
        for (int i = 0; i < _playTesters.Count; i++)
        {
            _playTesters[i].UpdateClickCounter();
        }

    }



    public void RefreshTestPlayers()
    {
        _playTesters = new List<PlayTester>();
        for (int i = 0; i < NoOfTesters; i++)
        {
            // Testers are numbered 1 to NoOfTesters, and that number becomes the device handle in
            // each tester's input data.
            _playTesters.Add(new PlayTester(i + 1));
        }
    }

    private void OnGamestateChanged(GameState state)
    {
        switch (state)
        {
            case GameState.RunningSession:
                {
                    SetPlayerClicks(1f, 30f);  //Testers would at random click either a bill or bounus symbol within the next 30 seconds.
                }
                break;
            case GameState.WaitingForSession:
                {
                    SetPlayerClicks(1f,5f);   //Testers would be quick to click on no jackpot message
                }
                break;
            default:
                break;
        }
    }

    private void SetPlayerClicks(float min, float max)
    {
        for (int i = 0; i < _playTesters.Count; i++)
        {
            // Random.Range with float bounds can return either bound, so a 1 to 30 second window
            // includes both ends.
            _playTesters[i].SetClickCounter(UnityEngine.Random.Range(min, max));
        }
    }
}
