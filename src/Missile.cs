using UnityEngine;

// a missile to be shot at a target
public class Missile : MonoBehaviour {
    private GameObject target;
    private float speed;
    /// <summary>
    /// Also keeps a double hit from scoring twice or decrementing the remaining count twice.
    /// </summary>
    private bool beenHit;        // prevents hitting the target multiple times

    private void Update() {
        // move towards location at speed
        transform.position = Vector3.MoveTowards(transform.position, target.transform.position, speed * Time.deltaTime);

        // when in location, destory the target and self
        if (transform.position == target.transform.position) {
            // Destroy takes effect at frame end, so the calls below still run with this position.
            Destroy(transform.root.gameObject);
            GameBrain.instance.newMissileExplosion(transform.position);
            GameBrain.instance.hitTarget(target);
            GameBrain.instance.PlayClipAtLocation(GameBrain.instance.getAirExplosionSound(), transform.position);
        }
    }

    // called when player hits the missile with an instant-hit weapon
    public void hit() {
        if (!beenHit) {
            beenHit = true;
            GameBrain.instance.addScoreForMissileHit();
            GameBrain.instance.newMissileExplosion(transform.position);
            GameBrain.instance.PlayClipAtLocation(GameBrain.instance.getAirExplosionSound(), transform.position);
            GameBrain.instance.decrementMissilesRemaining();
            Destroy(transform.root.gameObject);
        }
    }

    public void setSpeed(float newSpeed) {
        speed = newSpeed;
    }

    // sets new target and look at the target
    public void setTarget(GameObject newTarget) {
        target = newTarget;

        if (target != null) {
            transform.LookAt(target.transform.position);
        }
    }

    public void stopSmoke() {
        // Stops emission only; the first child ParticleSystem is the one stopped.
        gameObject.GetComponentInChildren<ParticleSystem>().Stop();
    }
}
