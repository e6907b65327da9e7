using UnityEngine;

/// <summary>
/// Population drives both the HUD and survival: hits subtract from it and the city is destroyed
/// once it reaches zero or below.
/// </summary>
public class City : MonoBehaviour {
    private bool destroyed = false;
    private int population;
    private Vector3 topOfCity;

    // for HUD
    private GUIStyle styleNormal;
    private GUIStyle styleAlert;
    private int alertThreshold;
    private bool hasBeenTagged = false;
    private bool HUD = true;

    // execute when city is destroyed
    private void explode() {
        destroyed = true;

        // create explosion
        GameBrain.instance.newCityExplosion(transform.position);
        GameBrain.instance.PlayClipAtLocation(GameBrain.instance.getGroundExplosionSound(), transform.position);

        // replace with a destroyed city mesh
        DestroyImmediate(GameBrain.instance.findChildGameObject(transform.gameObject, "CityMesh"));
        GameBrain.instance.attachChildGameObject(transform.gameObject, GameBrain.instance.newCityMeshDestroyed());

        // Recomputed so that the HUD anchor and hit explosions sit on the ruins.
        findTopOfCity();

        // remove the "warning" tag
        GameObject warningTag = GameBrain.instance.findChildGameObject(transform.gameObject, "WarningTag");
        if (warningTag != null) {
            Destroy(warningTag);
        }
    }

    private void findTopOfCity() {
        // set the value of the top of the city
        topOfCity.x = transform.position.x;
        topOfCity.y = transform.position.y + transform.GetComponentInChildren<MeshRenderer>().bounds.size.y;
        topOfCity.z = transform.position.z;
    }

    // displays HUD
    private void OnGUI() {
        // Styles are fetched lazily inside OnGUI, which only runs once GameBrain is up.
        if (styleNormal == null) {
            styleNormal = GameBrain.instance.getHUDStyle();
            styleAlert = GameBrain.instance.getHUDAlertStyle();
        }

        if (!destroyed && HUD) {
            // show alert styling if the next hit would destroy the city
            GUIStyle textStyle = styleNormal;
            if (population <= alertThreshold) {

                // blink
                if (GameBrain.instance.getHalfSecondTimerOn()) {
                    textStyle = styleAlert;
                }

                // add a tag so other scripts know this city is in a warning state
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

            // do not show HUD when city is off screen
            if (Camera.main.WorldToViewportPoint(transform.position).z > 0 && !GameBrain.instance.isPaused()) {
                // the population is centred above the top of the city
                GUIContent content = new GUIContent(population.ToString());
                Vector2 size = textStyle.CalcSize(content);
                Vector2 targetPos = Camera.main.WorldToScreenPoint(topOfCity);
                Vector2 textPos = GUIUtility.ScreenToGUIPoint(new Vector2(targetPos.x - size.x / 2, GameBrain.instance.getScreenSize().y - targetPos.y - size.y));

                // draw text
                GUI.Label(new Rect(textPos.x, textPos.y, size.x, size.y), content, textStyle);
            }
        }
    }

    private void Start() {
        findTopOfCity();
        // The HUD warns when the next hit would destroy the city.
        alertThreshold = GameBrain.instance.getPopulationHitLoss();
    }

    public bool isDestroyed() {
        return destroyed;
    }

    public void hit() {
        GameBrain.instance.newMissileExplosion(topOfCity);

        // if the city is still standing, it loses population
        if (!destroyed) {
            population -= GameBrain.instance.getPopulationHitLoss();

            // if the city has lost all its population, destroy the city
            if (population <= 0) {
                explode();
            }
        }
    }

    public int getPopulation() {
        // Hits can push the population below zero, so callers see zero rather than a negative count.
        return population < 0 ? 0 : population;
    }

    public void setPopulation(int newPopulation) {
        population = newPopulation;
    }

    // toggles HUD display
    public void setHUD(bool newHUD) {
        HUD = newHUD;
    }
}
