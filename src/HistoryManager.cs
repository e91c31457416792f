/*
 * Shows recent crash odds as a row of coloured badges. Each PastOddsUpdate is compared with the
 * end of a fixed buffer sized _maxNoOfGainsShown; when it differs, the buffer is shifted, the
 * incoming odds are copied into its end, and badges are created as needed and shown only for
 * positive values.
 */
using System.Collections.Generic;
using UnityEngine;

public class HistoryManager : MonoBehaviour
{
    [SerializeField] GameObject _gainsPrefab;
    [Tooltip("The maximum amount of gains that would show on the history at a time")]
    [SerializeField] int _maxNoOfGainsShown = 16;

    List<GainsHistoryUI> _gains = new List<GainsHistoryUI>();

    float[] _gainsExtended;

    [SerializeField] List<ColorUnit> _colorLibrary;

    private void OnEnable()
    {
        GameManager.PastOddsUpdate += ProcessGainsHistory;
    }

    private void OnDisable()
    {
        GameManager.PastOddsUpdate -= ProcessGainsHistory;
    }

    private void Start()
    {
        // Starts at zeros, which count as empty slots whose badges stay hidden.
        _gainsExtended = new float[_maxNoOfGainsShown];
    }

    void ProcessGainsHistory(float[] pastOdds)
    {
        //check if array is changed
        int sameLenght = CheckArrayChanged(_gainsExtended, pastOdds, pastOdds.Length);

        // Every position matched the buffer's end, so nothing changed. pastOdds must be no longer
        // than the buffer, since both are indexed from their ends.
        if (sameLenght == pastOdds.Length) //array is the same
            return;

        HelperFunctions.ShiftArray(_gainsExtended, 1);

        int target = _gainsExtended.Length - 1;
        int source = pastOdds.Length - 1;

        // Aligns the ends: with 16 slots and 3 odds, pastOdds[2] goes to slot 15, [1] to 14 and
        // [0] to 13.
        for (int i = 0; i < pastOdds.Length; i++)
        {
            _gainsExtended[target - i] = pastOdds[source - i];
        }

        UpdateGainsHistory(_gainsExtended);
    }

    void UpdateGainsHistory(float[] pastOdds)
    {
        //generate history objects depending on gains length
        int targetLength = pastOdds.Length <= _maxNoOfGainsShown ? pastOdds.Length - _gains.Count : _maxNoOfGainsShown - _gains.Count;

        // Only missing badges are made: the first 16-value call makes 16, later calls get zero or
        // a negative count and make none.
        for (int i = 0; i < targetLength; i++)
        {
            GainsHistoryUI gains = Instantiate(_gainsPrefab, transform).GetComponent<GainsHistoryUI>();
            _gains.Add(gains);
        }

        //update gains
        for (int i = 0; i < _gains.Count; i++)
        {
            if (i < pastOdds.Length && i < _maxNoOfGainsShown && pastOdds[i] > 0)
            {
                _gains[i].gameObject.SetActive(true);
                _gains[i].SetColor(GetGainColor(pastOdds[i]));
                _gains[i].SetText(pastOdds[i].ToString() + "x");

            }
            else
            {
                _gains[i].gameObject.SetActive(false);
            }
        }
    }

    int CheckArrayChanged(float[] A, float[] B, int checkLen)
    {
        int sameLenght = 0;
        int AEnd = A.Length - 1;
        int BEnd = B.Length - 1;

        for (int i = 0; i < checkLen; i++)
        {
            // Counts every match instead of stopping at the first difference.
            if (A[AEnd - i] == B[BEnd - i])
            {
                sameLenght++;
            }
        }

        return sameLenght;
    }

    public Color GetGainColor(float gain)
    {
        // _colorLibrary must be non-empty and sorted by ascending Value; a gain between two
        // entries blends their colours, so 1.5 between entries at 1 and 2 lands halfway.
        for (int i = 0; i < _colorLibrary.Count - 1; i++)
        {
            if (gain >= _colorLibrary[i].Value && gain < _colorLibrary[i + 1].Value)
            {
                return Color.Lerp(_colorLibrary[i].Color, _colorLibrary[i + 1].Color, (gain - _colorLibrary[i].Value) / (_colorLibrary[i + 1].Value - _colorLibrary[i].Value));
            }
        }

        // Gains below the first entry or at or above the last get the last colour.
        return _colorLibrary[_colorLibrary.Count - 1].Color;
    }
}
