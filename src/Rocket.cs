using UnityEngine;

// a rocket fired from a launcher at a point
public class Rocket : MonoBehaviour {
    private Vector3 target;
    private float speed;
    private bool willExplode;    // only a rocket aimed at something explodes on arrival

    private void Update() {
        // move towards location at speed
        transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);

        // when in location, destroy self and blow up every missile within range
        if (transform.position == target) {
            // Destroy takes effect at frame end, so the calls below still run with this position.
            Destroy(transform.root.gameObject);

            if (willExplode) {
                GameBrain.instance.newRocketExplosion(transform.position);
                GameBrain.instance.PlayClipAtLocation(GameBrain.instance.getAirExplosionSound(), transform.position);

                foreach (GameObject missile in GameObject.FindGameObjectsWithTag("Missile")) {
                    if (Vector3.Distance(missile.transform.position, transform.position) <= GameBrain.instance.getRocketExplosionSize()) {
                        missile.GetComponentInChildren<Missile>().hit();
                    }
                }
            }
        }
    }

    public void setSpeed(float newSpeed) {
        speed = newSpeed;
    }

    public void setWillExplode(bool newWillExplode) {
        willExplode = newWillExplode;
    }

    // sets new target and look at the target
    public void setTarget(Vector3 newTarget) {
        target = newTarget;
        transform.LookAt(target);
    }

    public void stopSmoke() {
        // Stops emission only; the first child ParticleSystem is the one stopped.
        gameObject.GetComponentInChildren<ParticleSystem>().Stop();
    }
}
