using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using UnityEngine.Events;

public class LetterSway : MonoBehaviour
{
    [SerializeField] SwayElement[] _letters;
    [SerializeField] RectTransform[] _connectors;
    [SerializeField] Vector2 _offset;
    [SerializeField] float _displacement;
    [SerializeField] float _speed;
    [SerializeField] float _tearAwaySpeed;

    private Vector2 _samplePos = Vector2.zero;
    private int _droppedNumber = -1;

    private void Start()
    {
    }

    private void Update()
    {
        if (_droppedNumber == -1)
        {
            for (int i = 0; i < _letters.Length; i++)
            {
                // Each letter samples the noise further back along the offset, so the wave travels
                // from letter to letter.
                float val = Mathf.PerlinNoise1D((_samplePos - i * _offset).x);
                val -= 0.5f;
                // The noise is centred on zero, and the sway amplitude grows linearly with the
                // index. With 5 letters, the last letter swings the full _displacement and the
                // first only a fifth of it.
                _letters[i].SetY(val * _displacement * (((float)i + 1) / _letters.Length));

                // Connector i joins letters i and i + 1, so the connectors array must be exactly
                // one shorter than the letters array.
                if (i < _connectors.Length)   //Connectors one less than letters
                {
                    SetConnector(_connectors[i], _letters[i], _letters[i + 1]);
                }
            }


            _samplePos += _speed * Time.deltaTime * _offset.normalized;
        }
        else  //When player wins/loses, start tearing letters
        {
            // Letters before the dropped one drift right, along with their connectors.
            for (int i = 0; i < _droppedNumber; i++)
            {
                _letters[i].Element.Translate(Vector3.right * _tearAwaySpeed * Time.deltaTime);
                _connectors[i].Translate(Vector3.right * _tearAwaySpeed * Time.deltaTime);

                if (i < _droppedNumber - 1)   //Connectors one less than letters
                {
                    SetConnector(_connectors[i], _letters[i], _letters[i + 1]);
                }
            }
            // The connector on the left of the gap gets a loose end. This assumes _droppedNumber
            // is at least 1, which FindClosest guarantees.
            SetConnectorStringEnd(_connectors[_droppedNumber - 1], _letters[_droppedNumber - 1], false);

            // Letters after the dropped one drift left. Connector i - 1 is the one to their left.
            for (int i = _droppedNumber + 1; i < _letters.Length; i++)
            {
                _letters[i].Element.Translate(Vector3.left * _tearAwaySpeed * Time.deltaTime);
                _connectors[i - 1].Translate(Vector3.left * _tearAwaySpeed * Time.deltaTime);

                if (i < _connectors.Length)
                {
                    SetConnector(_connectors[i], _letters[i], _letters[i + 1]);
                }
            }
            // The connector right after the dropped letter gets a loose end on the right-hand
            // piece, if such a connector exists.
            if (_droppedNumber < _connectors.Length)
                SetConnectorStringEnd(_connectors[_droppedNumber], _letters[_droppedNumber + 1], true);
        }
    }

    //Set the position and euler Z angle for connector string based on adjecent letter positions
    private void SetConnector(RectTransform connector, SwayElement l1, SwayElement l2)
    {
        var midLetter = (l1.RearEnd + l2.FrontEnd) / 2f;
        // The connector is sized to the gap between the facing ends and rotated to lie along it.
        var lenVector = l1.RearEnd - l2.FrontEnd;
        float length = lenVector.magnitude;
        float eulerZ = (Vector2.SignedAngle(Vector3.right, lenVector));
        connector.anchoredPosition = midLetter;
        connector.sizeDelta = new Vector2(length, connector.rect.height);
        connector.eulerAngles = new Vector3(0f, 0f, eulerZ);
    }

    //Set the end string of tear away and keep on disappearing by increasing x
    private void SetConnectorStringEnd(RectTransform connector, SwayElement l1, bool right)
    {

        // The loose end points one connector width outward and sags 30% of the way toward y = 0.
        // The length is left unchanged.
        Vector2 destPos = right ? new Vector2(l1.FrontEnd.x + connector.rect.width, Mathf.Lerp(l1.FrontEnd.y, 0f, 0.3f))
                                : new Vector2(l1.RearEnd.x - connector.rect.width, Mathf.Lerp(l1.FrontEnd.y, 0f, 0.3f));
        // The loose end hangs from the edge that faced the dropped letter.
        var edge = right ? l1.FrontEnd : l1.RearEnd;
        var midLetter = (edge + destPos) / 2f;
        var lenVector = edge - destPos;
        float eulerZ = Vector2.SignedAngle(Vector3.right, lenVector);
        connector.anchoredPosition = midLetter;
        connector.eulerAngles = new Vector3(0f, 0f, eulerZ);
    }

    //Find the letter closest to the player horizontally
    public (int, float) FindClosest(Player player)
    {
        int index = -1;
        float closent = float.MaxValue;
        // The result is signed: a negative value means the letter lies to the left of the player.
        // The index stays -1 only if there is one letter or fewer.
        for (int i = 1; i < _letters.Length; i++)     //Ignore first symbol, which could never reach the edge
        {
            float dist = _letters[i].Element.position.x - player.PlayerUI.Rect.position.x;
            if (Mathf.Abs(dist) < Mathf.Abs(closent))   //Can be negative as well. Hence abs is needed
            {
                index = i;
                closent = dist;
            }
        }
        return (index, closent);
    }

    //Animation for dropping one of the letters on win/loss, unparenting them and detaching from adjacent letters
    public async Task DropNumber(int index, PlayerDetailsUI playerUI)
    {
        _droppedNumber = index;
        _letters[index].Element.parent = playerUI.Rect; //Detach from parent
        // The fall distance in world units runs from the letter's bottom to the top of the player
        // panel. It is divided by the screen scale to turn it into anchored units.
        float yPos = playerUI.Rect.position.y + playerUI.PlayerTopPos + playerUI.Rect.rect.height * HelperFunctions.ScreenWidthScale() / 2f - (_letters[index].Element.position.y - _letters[index].Element.rect.height * HelperFunctions.ScreenWidthScale() / 2f);
        yPos /= HelperFunctions.ScreenWidthScale();
        // From d = ½at² with t = 2 s, the acceleration is 2d / 4, so the letter covers yPos
        // exactly as t reaches 2.
        float acc = 2 * yPos / (4f);  //4 -> animation time squared, seconds
        var pos = _letters[index].Element.anchoredPosition;
        float iniYPos = pos.y;
        // t runs from 0 to 2 over 2 seconds, so t is real seconds.
        await HelperFunctions.Fade_(0f,2f,2f,new FadeTemplate((t)=>{
            
            float fallIncr = 0.5f * acc * t * t;
            pos.y = iniYPos + fallIncr;
            _letters[index].Element.anchoredPosition = pos;
        }));
    }

    //Get the detached letter on win/loss
    public RectTransform GetLetterRectAndDisable(int index)
    {
        _letters[index].Element.gameObject.SetActive(false);
        return _letters[index].Element;
    }

    //Ini pos would be used to reset letters on the original position after win/loss
    public void SetIniPos()
    {
        for (int i = 0; i < _letters.Length; i++)
        {
            _letters[i].iniPos = _letters[i].Element.anchoredPosition;
        }
    }

    //Reset the previously won jackpot letters to default
    public void ResetToDefault()
    {
        _droppedNumber = -1;
        _samplePos = Vector2.zero;
        for (int i = 0; i < _letters.Length; i++)
        {
            // Letters are reparented back from the player panel before their positions are
            // restored.
            _letters[i].Element.parent = transform;
            _letters[i].Element.anchoredPosition = _letters[i].iniPos;
            _letters[i].Element.gameObject.SetActive(true);
            if (i < _connectors.Length)
            {
                // Connectors are put back on letter positions only. The next sway frame moves them
                // to their proper places.
                _connectors[i].anchoredPosition = _letters[i].iniPos;
            }
        }
    }

}

[System.Serializable]
public class SwayElement
{
    public RectTransform Element;
    public float Width;
    [HideInInspector] public Vector2 iniPos;

    /// <summary>
    /// These are the left and right edges along x, computed from Width rather than from the rect
    /// itself.
    /// </summary>
    public Vector2 RearEnd
    {
        get
        {
            return new Vector2(Element.anchoredPosition.x - Width / 2f, Element.anchoredPosition.y);
        }
    }

    public Vector2 FrontEnd
    {

        get
        {
            return new Vector2(Element.anchoredPosition.x + Width / 2f, Element.anchoredPosition.y);
        }
    }

    public void SetY(float y)
    {
        Element.anchoredPosition = new Vector2(Element.anchoredPosition.x, y);
    }
}
