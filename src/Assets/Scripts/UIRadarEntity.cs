/*
 * Radar pointer for one hero. After Initialize, Update destroys the pointer once the target is
 * gone and hides the object when the target is dead. It hides the image when the target is within
 * 6.8 units or invisible, and otherwise rotates about Z to point to where the target lies relative
 * to the player's facing.
 */
using UnityEngine;

public class UIRadarEntity : MonoBehaviour
{
	[SerializeField] UnityEngine.UI.Image img;

	Camera cameraRef;
	private Hero target;
	private bool initialized = false;

	public void Initialize( Hero pHero, Camera pCam )
	{
		target = pHero;
		initialized = true;
	}
	
	private static float MIN_DIST = 6.8f;





	void Update ()
	{
		if ( !initialized )
			return;

		// This also catches a destroyed Hero, because Unity's overloaded equality reports
		// destroyed objects as null.
		if ( target == null )
		{
			Destroy(gameObject);
			return;
		}
		if(target.IsDead())
		{
			// An inactive object gets no Update calls, so the pointer stays hidden until something
			// re-enables it.
			gameObject.SetActive(false);
			return;
		}

		
		float dist = Vector3.Distance(GameManager.Instance.ThePlayer.transform.position, target.transform.position);
		if (dist < MIN_DIST || target.IsInvisible())
		{
			img.enabled = false;
		}
		else
		{
			img.enabled = true;
			
			Vector3 fwd = new Vector3(GameManager.Instance.ThePlayer.transform.forward.x, GameManager.Instance.ThePlayer.transform.forward.y, GameManager.Instance.ThePlayer.transform.forward.z);
			fwd.Normalize();
			Vector3 toEnemy = (target.transform.position - GameManager.Instance.ThePlayer.transform.position);
			toEnemy.Normalize();
			// The dot product of two unit vectors is the cosine of their angle; a target straight
			// to the side gives 0, which becomes 90 degrees.
			float ang = Vector3.Dot(fwd, toEnemy);

			// Clamping keeps Acos valid when rounding pushes the dot product just outside -1 to 1.
			ang = Mathf.Acos(Mathf.Clamp(ang, -1f, 1f));
			ang = ang*Mathf.Rad2Deg;


			Vector3 cross = Vector3.Cross(fwd, toEnemy);

			// A target to the right gives a positive cross y and a clockwise (negative Z) turn; a
			// target to the left gives a counterclockwise turn by ang.
			if (cross.y < 0)
			{
				transform.rotation = Quaternion.Euler(new Vector3(0, 0, ang));
			}
			else
			{
				transform.rotation = Quaternion.Euler(new Vector3(0, 0, -ang));
			}
		}

	}


}
