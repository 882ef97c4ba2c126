/*
 * Moves a game piece under the player's single finger on each physics step and turns touch and
 * collision conditions into loss and star events. While GV.GamesStarts is true, FixedUpdate raises
 * OnLoose(3) for several touches and OnLoose(4) for none. With exactly one touch it moves the
 * piece to the touch's world point and stretches a child BoxCollider2D backwards along the last
 * step, so the box covers the path swept since the previous step. With one touch during play,
 * collisions raise OnLoose(1) for objects not tagged NoWall and OnStar for one named Star, and
 * they push NoWall bodies. EventManager's OnParticleSystem commands toggle this object's particle
 * emission and halo.
 */
using UnityEngine;
using System.Collections;

public class CheckTouches : MonoBehaviour
{
    public delegate void EventAction(int e);
    public delegate void TakeStar();
    public static event EventAction OnLoose;
    public static event TakeStar OnStar;

    /// <summary>
    /// Holds the last step's movement in world units divided by the piece's x scale. FixedUpdate
    /// sets it and OnCollisionEnter2D reads it for the push.
    /// </summary>
    private Vector2 ShiftVector;
    public float ForceMultiplier = 1;

    /// <summary>
    /// Both points start at the origin. A zero PreviousWorldPos marks that there is no earlier
    /// touch point yet.
    /// </summary>
    private Vector3 CurrentWorldPos = new Vector3(0, 0, 0);
    private Vector3 PreviousWorldPos = new Vector3(0, 0, 0);

    void OnEnable()
    {
        EventManager.OnParticleSystem += particleSystems;
    }

    void OnDisable()
    {
        EventManager.OnParticleSystem -= particleSystems;
    }

    void particleSystems(string command)
    {
        if (command == "_start" )
        {
            gameObject.GetComponent<ParticleSystem>().enableEmission = true;
            (gameObject.GetComponent("Halo") as Behaviour).enabled = true;
        }
        else
        if (command == "_end")
        {
            gameObject.GetComponent<ParticleSystem>().enableEmission = false;
            (gameObject.GetComponent("Halo") as Behaviour).enabled = false;
        }
        else
        if (command == "_clear")
        {
            // _clear also removes the particles already emitted. Any other command string is
            // ignored.
            gameObject.GetComponent<ParticleSystem>().Clear();
            (gameObject.GetComponent("Halo") as Behaviour).enabled = false;
        }
    }

    void FixedUpdate()
    {
        // EventManager's LooseTheGame sets GV.GamesStarts to false, so when it is subscribed these
        // losses fire once per run and not on every step.
        if ((Input.touchCount > 1) && (GV.GamesStarts == true)) { OnLoose(3); } // если больше одного прикосновения то Вы проиграли.
        if ((Input.touchCount == 0) && (GV.GamesStarts == true)) { OnLoose(4); } 

        if ((Input.touchCount == 1) && (GV.GamesStarts == true))
        {
            PreviousWorldPos = CurrentWorldPos;
            CurrentWorldPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
            transform.position = new Vector3(CurrentWorldPos.x, CurrentWorldPos.y, 0);


            Vector2 v1 = new Vector2(PreviousWorldPos.x, PreviousWorldPos.y);
            Vector2 v2 = new Vector2(CurrentWorldPos.x, CurrentWorldPos.y);
            // Worked example: a move from (0,0) to (2,0) at x scale 0.5 gives ShiftVector (4,0)
            // and length 4.
            ShiftVector = (v2 - v1) / gameObject.transform.localScale.x;
            float length = ShiftVector.magnitude;
            // A step of 0.1 or less keeps a box of length 1, so the box never shrinks to nearly
            // nothing while the finger is still.
            if (ShiftVector.magnitude <= 0.1f)
            {
                length = 1.0f;
            }
            // A zero previous point means this is the first step after a reset, when there is no
            // path to cover, so the box is switched off instead.
            if (((v1.x != 0) || (v1.y != 0)))
            {
                // The box stays off with the circle while wait() lets a pushed body get clear.
                transform.GetChild(0).gameObject.GetComponent<BoxCollider2D>().enabled = gameObject.GetComponent<CircleCollider2D>().enabled;
                transform.GetChild(0).gameObject.GetComponent<BoxCollider2D>().size = new Vector2(length, 1);
                // The offset of -length/2 places the box behind the piece. After the rotation
                // below, it runs from the previous position to the current one.
                transform.GetChild(0).gameObject.GetComponent<BoxCollider2D>().offset = new Vector2(-length * 0.5f, 0);
                transform.GetChild(0).gameObject.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(ShiftVector.y, ShiftVector.x) * Mathf.Rad2Deg);
            }
            else
            {
                transform.GetChild(0).gameObject.GetComponent<BoxCollider2D>().enabled = false;
            }
        }
        // Outside play, the points and the box are reset so the next run starts with no path from
        // an old one.
        if (GV.GamesStarts == false)
        {
            CurrentWorldPos = new Vector3(0, 0, 0);
            PreviousWorldPos = new Vector3(0, 0, 0);
            transform.GetChild(0).gameObject.GetComponent<BoxCollider2D>().size = new Vector2(1, 1);
            transform.GetChild(0).gameObject.GetComponent<BoxCollider2D>().offset = new Vector2(0, 0);
            transform.GetChild(0).gameObject.transform.eulerAngles = new Vector3(0, 0, 0);
        }
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        //пион об стену
        if ((Input.touchCount == 1) && (GV.GamesStarts == true))
        {
            if (col.gameObject.tag != "NoWall")
            {
                OnLoose(1);
            }
        }

        //если кубик коснулся звёздочки
        if ((Input.touchCount == 1) && (GV.GamesStarts == true))
        {
            if (col.gameObject.name == "Star")
            {
                OnStar();
            }
        }

        //пинок
        if ((Input.touchCount == 1) && (GV.GamesStarts == true))
        {
            if (col.gameObject.tag == "NoWall")
            {
                // The force grows with the square of the step, because ShiftVector is multiplied
                // by its own magnitude. A step of length 2 gives a force of 4 × ForceMultiplier.
                col.gameObject.GetComponent<Rigidbody2D>().AddForce(ShiftVector * ForceMultiplier * ShiftVector.magnitude);
                if (ShiftVector.magnitude > 10f)
                {
                    StartCoroutine(wait());
                }
            }
        }
    }
    IEnumerator wait()
    {
        // Disabling is put off by one frame, until after the collision callback that started this
        // coroutine has returned.
        yield return null;
        gameObject.GetComponent<CircleCollider2D>().enabled = false;
        gameObject.transform.GetChild(0).gameObject.GetComponent<BoxCollider2D>().enabled = false;
        yield return new WaitForSeconds(0.3f);
        gameObject.GetComponent<CircleCollider2D>().enabled = true;
        gameObject.transform.GetChild(0).gameObject.GetComponent<BoxCollider2D>().enabled = true;
    }
}
