using UnityEngine;

/// <summary>
/// Remaining ammo drives both the HUD and survival: hits subtract from it and the launcher is
/// destroyed once it reaches zero or below.
/// </summary>
public class Launcher : MonoBehaviour {
    private Vector3 target;
    private bool destroyed = false;
    private bool willExplode;
    private int ammo;
    private Vector3 topOfLauncher;

    // for HUD
    private GUIStyle styleNormal;
    private GUIStyle styleAlert;
    private int alertThreshold;
    private bool hasBeenTagged = false;
    private bool HUD = true;

    // execute when launcher is destroyed
    private void explode() {
        destroyed = true;

        // create explosion
        GameBrain.instance.newLauncherExplosion(transform.position);
        GameBrain.instance.PlayClipAtLocation(GameBrain.instance.getGroundExplosionSound(), transform.position);

        // replace with a destroyed launcher mesh
        DestroyImmediate(GameBrain.instance.findChildGameObject(transform.gameObject, "LauncherMesh"));
        GameBrain.instance.attachChildGameObject(transform.gameObject, GameBrain.instance.newLauncherMeshDestroyed());

        // Recomputed because the replacement mesh has a different height, so the HUD anchor and
        // hit explosions sit on the wreck.
        findTopOfLauncher();

        // remove the "warning" tag
        GameObject warningTag = GameBrain.instance.findChildGameObject(transform.gameObject, "WarningTag");
        if (warningTag != null) {
            Destroy(warningTag);
        }
    }

    private void findTopOfLauncher() {
        // set the value of the top of the launcher
        topOfLauncher.x = transform.position.x;
        // Assumes a MeshRenderer exists among the children; the first one found sets the height.
        topOfLauncher.y = transform.position.y + transform.GetComponentInChildren<MeshRenderer>().bounds.size.y;
        topOfLauncher.z = transform.position.z;
    }

    // displays HUD
    private void OnGUI() {
        // Styles are fetched lazily inside OnGUI, which only runs once GameBrain is up.
        if (styleNormal == null) {
            styleNormal = GameBrain.instance.getHUDStyle();
            styleAlert = GameBrain.instance.getHUDAlertStyle();
        }

        if (!destroyed && HUD) {
            // show alert styling if there is a dangerously low amount of ammo
            GUIStyle textStyle = styleNormal;
            if (ammo <= alertThreshold) {

                // blink
                if (GameBrain.instance.getHalfSecondTimerOn()) {
                    textStyle = styleAlert;
                }

                // add a tag so other scripts know this launcher is in a warning state
                if (!hasBeenTagged) {
                    GameObject obj = new GameObject();
                    obj.name = "WarningTag";
                    obj.tag = "Warning";
                    obj.transform.parent = transform;
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localEulerAngles = Vector3.zero;
                    hasBeenTagged = true;
                }
            }

            // do not show HUD when launcher is off screen
            if (Camera.main.WorldToViewportPoint(transform.position).z > 0 && !GameBrain.instance.isPaused()) {
                // calculations to position the text above the launcher
                GUIContent content = new GUIContent(ammo.ToString());
                Vector2 size = textStyle.CalcSize(content);
                Vector2 targetPos = Camera.main.WorldToScreenPoint(topOfLauncher);
                // Screen space has y up and GUI space y down, so y is flipped, and the label is
                // centred horizontally and raised by its own height to sit above the top.
                Vector2 textPos = GUIUtility.ScreenToGUIPoint(new Vector2(targetPos.x - size.x / 2, GameBrain.instance.getScreenSize().y - targetPos.y - size.y));

                // draw text
                GUI.Label(new Rect(textPos.x, textPos.y, size.x, size.y), content, textStyle);
            }
        }
    }

    private void Start() {
        findTopOfLauncher();
        // The alert threshold equals one hit's ammo loss, so the HUD warns when the next hit would
        // destroy the launcher, e.g. with a loss of 5, at ammo 5 or less.
        alertThreshold = GameBrain.instance.getAmmoHitLoss();
    }

    // fire a rocket at whatever is under the screen centre, or towards maximum range if nothing is in the way
    public void fire() {
        if (ammo > 0) {
            // Default aim point is the screen centre at maximum range, used when the ray hits
            // nothing.
            target = Camera.main.ScreenToWorldPoint(new Vector3(GameBrain.instance.getScreenSize().x / 2, GameBrain.instance.getScreenSize().y / 2, GameBrain.instance.getMaximumRange()));

            // calculate target and whether or not the target will blow up at the end of its travels
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit)) {
                target = hit.point;
                // Only rockets aimed at something explode on arrival; misses just fly to max
                // range.
                willExplode = true;
            } else {
                willExplode = false;
            }

            ammo--;
            GameBrain.instance.newRocket(transform.position, target, willExplode);
            GameBrain.instance.PlayClipAtLocation(GameBrain.instance.getRocketLaunchSound(), transform.position);
        }
    }

    public bool isDestroyed() {
        return destroyed;
    }

    public void hit() {
        GameBrain.instance.newMissileExplosion(topOfLauncher);

        // if the launcher is still standing, it loses ammo
        if (!destroyed) {
            // Ammo can go negative here; getAmmo clamps it for callers, but the raw value is what
            // triggers explode below.
            ammo -= GameBrain.instance.getAmmoHitLoss();

            // if the launcher has lost all its ammo, destroy the launcher
            if (ammo <= 0) {
                explode();
            }
        }
    }

    public int getAmmo() {
        // Hits can push ammo below zero, so callers see zero rather than a negative count.
        return ammo < 0 ? 0 : ammo;
    }

    public void setAmmo(int newAmmo) {
        ammo = newAmmo;
    }

    // toggles HUD display
    public void setHUD(bool newHUD) {
        HUD = newHUD;
    }
}
