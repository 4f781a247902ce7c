/// <summary>
/// Stores one touch sample (phase, finger id, position, position change and time step), built
/// either from five separate values or by copying a UnityEngine.Touch. The setters are private, so
/// outside code can read the values but cannot change them after construction. ToString joins the
/// five values with commas.
/// </summary>
public struct TouchData
{
    private UnityEngine.TouchPhase phaseValue;
    private int fingerIdValue;
    private UnityEngine.Vector2 positionValue;
    private UnityEngine.Vector2 deltaPositionValue;
    private float deltaTimeValue;

    public UnityEngine.TouchPhase phase
    {
        get { return phaseValue; }
        private set { phaseValue = value; }
    }

    public int fingerId
    {
        get { return fingerIdValue; }
        private set { fingerIdValue = value; }
    }

    public UnityEngine.Vector2 position
    {
        get { return positionValue; }
        private set { positionValue = value; }
    }

    public UnityEngine.Vector2 deltaPosition
    {
        get { return deltaPositionValue; }
        private set { deltaPositionValue = value; }
    }

    public float deltaTime
    {
        get { return deltaTimeValue; }
        private set { deltaTimeValue = value; }
    }

    public TouchData(UnityEngine.TouchPhase phase, int fingerId, UnityEngine.Vector2 position, UnityEngine.Vector2 deltaPosition, float deltaTime)
    {
        // Zeroing the whole struct first assigns every backing field, which C# requires before the
        // property setters can be called on this.
        this = default(TouchData);
        this.phase = phase;
        this.fingerId = fingerId;
        this.position = position;
        this.deltaPosition = deltaPosition;
        this.deltaTime = deltaTime;
    }

    public TouchData(UnityEngine.Touch touch)
    {
        // Needed for the same reason as in the other constructor.
        this = default(TouchData);
        phase = touch.phase;
        fingerId = touch.fingerId;
        position = touch.position;
        deltaPosition = touch.deltaPosition;
        deltaTime = touch.deltaTime;
    }

    public override string ToString()
    {
        // Values appear in constructor order. The Vector2 text has its own comma, so splitting the
        // result on commas gives more than five pieces.
        return string.Concat(new object[] { phase.ToString(), ",", fingerId, ",", position, ",", deltaPosition, ",", deltaTime });
    }
}
