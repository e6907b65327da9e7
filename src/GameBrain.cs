/*
 * Runs a missile-defence game as a single Unity component, driven by a state machine that goes
 * from attract mode to game start, wave start, play, wave end and game over. changeState always
 * runs the old state's exit handler before the new state's enter handler. Each frame Update
 * advances a chain of blinking timers, runs the current state's logic and turns controller,
 * keyboard and mouse input into aiming, firing and pausing. OnGUI draws the current state's text
 * through a matrix that fits an 800x600 canvas to the screen. Cities and launchers are cloned from
 * loaded prefabs into a ring around the origin and found again later by their tags. Score, wave
 * number and the missile budget are kept here and changed by the state handlers and by the public
 * methods reached through the static instance.
 */
using UnityEngine;

/// <summary>
/// Implements the OUYA menu-button listener so the console's menu button toggles pause; Awake
/// registers it and OnDestroy removes it, both only on OUYA hardware.
/// </summary>
public class GameBrain : MonoBehaviour, OuyaSDK.IMenuButtonUpListener
{
	/// <summary>
	/// NONE is only the value before Start enters ATTRACT_MODE, and it has no enter, exit, update
	/// or GUI handler.
	/// </summary>
	private enum GAME_STATE
	{
		NONE,
		ATTRACT_MODE,
		START_GAME,
		START_LEVEL,
		PLAYING_LEVEL,
		END_LEVEL,
		GAME_OVER
	}
	
	/// <summary>
	/// Size of the virtual canvas that all GUI layout uses; OnGUI scales it to the real screen and
	/// keeps its 4:3 shape.
	/// </summary>
	static private float guiWidth = 800.0f;
	static private float guiHeight = 600.0f;
	
	/// <summary>
	/// Index into the combined list of cities followed by launchers, as drawn by the last
	/// findTarget call; -1 matches no index.
	/// </summary>
	private int lastTargetId = -1;

	/// <summary>
	/// Prefabs loaded from Resources in Start and cloned by the new* factory methods.
	/// </summary>
	private GameObject objectRocket;
	private GameObject objectRocketExplosion;
	private GameObject objectCity;
	private GameObject objectCityMeshDestroyed;
	private GameObject objectCityExplosion;
	private GameObject objectLauncher;
	private GameObject objectLauncherMeshDestroyed;
	private GameObject objectLauncherExplosion;
	private GameObject objectMissile;
	private GameObject objectMissileExplosion;
	
	private Font fontCharlieDotted;
	
	private AudioClip soundAirRaidSiren;
	private AudioClip soundRocketLaunch;
	/// <summary>
	/// getGroundExplosionSound and getAirExplosionSound pick a random slot from these arrays, so
	/// Start must fill every slot.
	/// </summary>
	private AudioClip[] soundGroundExplosions = new AudioClip[2];
	private AudioClip[] soundAirExplosions = new AudioClip[5];
	private AudioClip soundIntroMusic;
	/// <summary>
	/// One track per wave, selected through currentLevelMusic and cycled in stateExit_END_LEVEL.
	/// </summary>
	private AudioClip[] soundLevelMusic = new AudioClip[6];
	
	private GameObject objectCrosshair;
	private GameObject objectPauseMenu;
	
	/// <summary>
	/// gameWave is 0 before the first wave and stateEnter_START_LEVEL raises it, so wave 1 is the
	/// first one played and every per-wave formula uses gameWave - 1.
	/// </summary>
	private int gameWave;
	private int gameScore;
	
	/// <summary>
	/// missileInterval holds the seconds left before the next missile may spawn and is counted down
	/// in state_PLAYING_LEVEL; missilesRemaining starts at the wave's missile count and is lowered
	/// only through decrementMissilesRemaining.
	/// </summary>
	private float missileInterval;
	private int missilesRemaining;
	
	private int currentLevelMusic;
	
	/// <summary>
	/// guiMatrix is built once in the first OnGUI call; guiRect covers the whole virtual canvas,
	/// which is what the centred big labels are drawn into.
	/// </summary>
	private Matrix4x4 guiMatrix = Matrix4x4.identity;
	private Rect guiRect = new Rect(0, 0, guiWidth, guiHeight);
	
	/// <summary>
	/// Taken once when the component is created, and on OUYA Awake overwrites it with 1280x720.
	/// OnGUI, the crosshair placement and getScreenSize all use this stored value, not the live
	/// Screen size.
	/// </summary>
	private Vector2 screenSize = new Vector2(Screen.width, Screen.height);
	
	/// <summary>
	/// These are five blinking timers. After resetTimers each flag is true, and it then flips every
	/// 0.5, 1, 3, 6 or 12 seconds. States use the flags for blinking text and also as delays, by
	/// acting the first time a flag reads false after a reset.
	/// </summary>
	private float halfSecondTimer = 0.5f;
	private bool halfSecondTimerOn = true;
	private float oneSecondTimer = 1.0f;
	private bool oneSecondTimerOn = true;
	private float threeSecondTimer = 3.0f;
	private bool threeSecondTimerOn = true;
	private float sixSecondTimer = 6.0f;
	private bool sixSecondTimerOn = true;
	private float twelveSecondTimer = 12.0f;
	private bool twelveSecondTimerOn = true;
	
	// YELLOW, RED, GREEN, BLUE
	private Color[,] controllerColors = new Color[,]
	{
		{ Color.yellow, Color.red, Color.green, Color.blue },
		{ Color.yellow, Color.red, Color.green, Color.blue },
		{ Color.yellow, Color.red, Color.green, Color.blue },
		{ Color.yellow, Color.red, Color.green, Color.blue },
		{ Color.green, Color.red, Color.blue, new Color( 1.0f, 0.4117f, 0.7058f, 1.0f ) },
		{ Color.yellow, Color.red, Color.green, Color.blue },
		{ Color.yellow, Color.red, Color.green, Color.blue },
		{ Color.yellow, Color.red, Color.green, Color.blue },
		{ Color.yellow, Color.red, Color.green, Color.blue }
	};
	
	/// <summary>
	/// Cast to int to choose the row of controllerColors. The column is the launcher number 0 to 3,
	/// which is also the order of the crosshair arms Top, Right, Bottom and Left coloured in Start.
	/// </summary>
	private OuyaControllerType currentController = OuyaControllerType.Unknown;

	/// <summary>
	/// These set the radius of the ring of cities and the ring of launchers around the origin, and
	/// the height above a chosen spot where missiles enter.
	/// </summary>
	public float cityDistance = 250.0f;
	public float launcherDistance = 300.0f;
	public float entryPointAltitude = 500.0f;
	
	/// <summary>
	/// Each of these starts at its base value on wave 1 and moves by its step for each later wave;
	/// resetMissileInterval, newMissile and getMissilesInWave apply them.
	/// </summary>
	public float missileIntervalBase = 3.0f;
	public float missileIntervalDecrease = 0.25f;
	public float missileMaximumBase = 3.0f;
	public float missileMaximumIncrease = 1.0f;
	public float missileBaseSpeed = 20.0f;
	public float missileSpeedIncrease = 3.0f;
	public float missileCountBase = 5.0f;
	public float missileCountIncrease = 5.0f;
	
	public float rocketSpeed = 200.0f;
	public float rocketExplosionSize = 25.0f;
	
	/// <summary>
	/// Starting population and ammo, plus the amount a hit removes; the hit losses are exposed
	/// through getPopulationHitLoss and getAmmoHitLoss.
	/// </summary>
	public int cityPopulation = 50;
	public int cityPopulationLostOnHit = 10;
	public int launcherAmmo = 50;
	public int launcherAmmoLostOnHit = 10;
	
	/// <summary>
	/// Hits add scoreForMissileHit through addScoreForMissileHit. stateEnter_END_LEVEL adds the
	/// wave bonus and the per-person and per-round bonuses.
	/// </summary>
	public int scoreForMissileHit = 25;
	public int scoreForWaveCleared = 250;
	public int scoreSurvivorBonus = 1;
	public int scoreAmmoBonus = 3;
	
	/// <summary>
	/// Degrees of turn per frame at full stick deflection or per unit of mouse axis; the min/max
	/// pairs below clamp yaw and pitch in Update.
	/// </summary>
	public float joystickSensitivityX = 5.0f;
	public float joystickSensitivityY = 5.0f;
	public float mouseSensitivityX = 5.0f;
	public float mouseSensitivityY = 5.0f;
	
	public float minimumX = -360.0f;
	public float maximumX = 360.0f;
	public float minimumY = -10.0f;
	public float maximumY = 90.0f;
	
	/// <summary>
	/// The controller slot that is read for input and whose controller type picks the colours and
	/// the instruction text.
	/// </summary>
	public OuyaPlayer player = OuyaPlayer.P01;
	
	/// <summary>
	/// Passed to OuyaInput in Start before the first controller scan.
	/// </summary>
	public DeadzoneType deadzoneType = DeadzoneType.CircularClip;
	public float deadzone = 0.05f;
	public float triggerTreshold = 0.2f;
	public EditorWorkPlatform editorWorkPlatform;
	
	public bool continiousScan;
	
	/// <summary>
	/// rotationY keeps the pitch between frames only in this field, while rotationX is read again
	/// from the camera yaw at each movement step.
	/// </summary>
	private float rotationX = 0.0f;
	private float rotationY = 0.0f;
	
	/// <summary>
	/// Button states from the previous frame; Update fires on the frame a button goes from pressed
	/// to released.
	/// </summary>
	private bool last_O = false;
	private bool last_U = false;
	private bool last_Y = false;
	private bool last_A = false;
	private bool last_System = false;

	/// <summary>
	/// Change this only through changeState so that the exit and enter handlers run.
	/// </summary>
	private GAME_STATE state = GAME_STATE.NONE;
	
	/// <summary>
	/// Set to this component in Start, which gives other scripts a static way to call the public
	/// methods below.
	/// </summary>
	public static GameBrain instance;
	
	/// <summary>
	/// Created on the first OnGUI call, because GUIStyle("label") reads the GUI skin;
	/// styleBigYellowLCD being null is the sign that this setup has not run yet.
	/// </summary>
	private GUIStyle styleBigYellowLCD;
	private GUIStyle styleSmallYellowLCD;
	private GUIStyle styleSmallYellowLCDCentered;
	private GUIStyle styleSmallWhiteText;
	private GUIStyle styleSmallRedText;
	private GUIStyle styleMenu;
	
	/// <summary>
	/// attractModeRotator is the camera yaw in degrees on the intro screens; attractModeShowing
	/// selects the intro page, where 0 is the title, 1 the instructions and 2 the credits.
	/// </summary>
	private float attractModeRotator = 0.0f;
	/// <summary>
	/// While hidden, the four legend models wait at this distant point. They are shrunk to
	/// attractModeObjectScale so they fit beside the text when shown attractModeObjectDistance in
	/// front of the camera. Their screen positions are written in the GUI pass and read in the next
	/// Update.
	/// </summary>
	private Vector3 attractModeObjectHiddenPosition = new Vector3( 2000, 2000, 2000 );
	private Vector3 attractModeObjectScale = new Vector3( 0.03f, 0.03f, 0.03f );
	private int attractModeShowing = 0;
	private float attractModeObjectDistance = 5.0f;
	private GameObject attractModeRocket;
	private Vector3 attractModeRocketScreenPosition;
	private GameObject attractModeMissile;
	private Vector3 attractModeMissileScreenPosition;
	private GameObject attractModeCity;
	private Vector3 attractModeCityScreenPosition;
	private GameObject attractModeLauncher;
	private Vector3 attractModeLauncherScreenPosition;
	
	/// <summary>
	/// These hold sources returned by PlayClipAtLocation. Their objects are destroyed when the clip
	/// ends, and after that Unity's null comparison treats these references as null.
	/// </summary>
	private AudioSource startGameMusic;
	/// <summary>
	/// Counts fire presses during START_GAME: 0 shows the object legend, 1 the detailed controls,
	/// and 2 starts the first wave.
	/// </summary>
	private int startGameShowing = 0;
	
	private AudioSource startLevelAirRaidSound;
	
	private AudioSource playingLevelMusic;
	
	/// <summary>
	/// Latches once oneSecondTimerOn first goes false after END_LEVEL begins, so the results stay
	/// up when the flag turns back on.
	/// </summary>
	private bool endLevelTimerFired = false;
	
	/// <summary>
	/// On OUYA this forces a 1280x720 fullscreen resolution and writes screenSize directly to match
	/// it, then registers for menu button events.
	/// </summary>
	private void Awake( )
	{
		if ( OuyaSDK.IsOUYA( ) )
		{
			Screen.SetResolution( 1280, 720, true );
			screenSize = new Vector2( 1280.0f, 720.0f );
			
			OuyaSDK.registerMenuButtonUpListener( this );
		}
	}
	
	/// <summary>
	/// Exits the old state, stores the new one, then enters it. Enter handlers can rely on the exit
	/// having run first; for example, stateExit_START_GAME sets gameWave to 0 before
	/// stateEnter_START_LEVEL raises it to 1. Changing to the current state exits it and enters it
	/// again.
	/// </summary>
	private void changeState( GAME_STATE newState )
	{
		switch( state )
		{
		case GAME_STATE.ATTRACT_MODE:
			stateExit_ATTRACT_MODE( );
			break;
		case GAME_STATE.START_GAME:
			stateExit_START_GAME( );
			break;
		case GAME_STATE.START_LEVEL:
			stateExit_START_LEVEL( );
			break;
		case GAME_STATE.PLAYING_LEVEL:
			stateExit_PLAYING_LEVEL( );
			break;
		case GAME_STATE.END_LEVEL:
			stateExit_END_LEVEL( );
			break;
		case GAME_STATE.GAME_OVER:
			stateExit_GAME_OVER( );
			break;
		}
		
		state = newState;
		
		switch( state )
		{
		case GAME_STATE.ATTRACT_MODE:
			stateEnter_ATTRACT_MODE( );
			break;
		case GAME_STATE.START_GAME:
			stateEnter_START_GAME( );
			break;
		case GAME_STATE.START_LEVEL:
			stateEnter_START_LEVEL( );
			break;
		case GAME_STATE.PLAYING_LEVEL:
			stateEnter_PLAYING_LEVEL( );
			break;
		case GAME_STATE.END_LEVEL:
			stateEnter_END_LEVEL( );
			break;
		case GAME_STATE.GAME_OVER:
			stateEnter_GAME_OVER( );
			break;
		}
	}
	
	/// <summary>
	/// Removes every city and launcher by tag. Unity's Destroy takes effect at the end of the
	/// frame, so tag searches later in the same frame still find these objects.
	/// </summary>
	private void destroyGameBoard( )
	{
		GameObject[] cities = GameObject.FindGameObjectsWithTag( "City" );
		foreach( GameObject city in cities )
		{
			Destroy( city );
		}
		
		GameObject[] launchers = GameObject.FindGameObjectsWithTag( "Launcher" );
		foreach( GameObject launcher in launchers )
		{
			Destroy( launcher );
		}
	}
	
	/// <summary>
	/// Picks any city or launcher at random, whether destroyed or not, and returns the point
	/// straight above it at entryPointAltitude. The random float is truncated to an index into the
	/// cities followed by the launchers: with 12 cities and 4 launchers, a draw of 13.6 becomes 13,
	/// which is launcher 1.
	/// </summary>
	private Vector3 findEntryPoint( )
	{
		GameObject[] cities = GameObject.FindGameObjectsWithTag( "City" );
		GameObject[] launchers = GameObject.FindGameObjectsWithTag( "Launcher" );
		
		GameObject target = null;
		
		int totalTargets = cities.Length + launchers.Length;
		
		int whichTarget = (int) Random.Range( 0.0f, totalTargets );
		if ( whichTarget < cities.Length )
		{
			target = cities[ whichTarget ];
		}
		else
		{
			whichTarget -= cities.Length;
			target = launchers[ whichTarget ];
		}
		
		return new Vector3( target.transform.position.x, entryPointAltitude, target.transform.position.z );
	}
	
	/// <summary>
	/// Returns a random city or launcher that is not destroyed, or null when none survives. It
	/// first counts the survivors, then draws indices into the combined list until it lands on a
	/// live one. The inner loop redraws when the index equals lastTargetId, but only while more
	/// than one target survives, since with a single survivor that index may be the only valid one.
	/// </summary>
	private GameObject findTarget( )
	{
		GameObject[] cities = GameObject.FindGameObjectsWithTag( "City" );
		GameObject[] launchers = GameObject.FindGameObjectsWithTag( "Launcher" );
		
		GameObject target = null;
		
		int totalTargets = cities.Length + launchers.Length;
		
		int aliveTargets = 0;
		
		foreach( GameObject city in cities )
		{
			if ( !city.GetComponentInChildren<City>( ).isDestroyed( ) )
			{
				aliveTargets++;
			}
		}
		
		foreach( GameObject launcher in launchers )
		{
			if ( !launcher.GetComponentInChildren<Launcher>( ).isDestroyed( ) )
			{
				aliveTargets++;
			}
		}
		
		if ( aliveTargets > 0 )
		{
			bool alive = false;
			
			do
			{
				int whichTarget;
				
				do
				{
					whichTarget = (int) Random.Range( 0.0f, totalTargets );
				}while( whichTarget == lastTargetId && aliveTargets > 1 );
				
				// Stored before the alive check, so a draw that lands on a destroyed target still
				// becomes the index to avoid on the next call.
				lastTargetId = whichTarget;
				
				if ( whichTarget < cities.Length )
				{
					target = cities[ whichTarget ];
					alive = !target.GetComponentInChildren<City>( ).isDestroyed( );
				}
				else
				{
					whichTarget -= cities.Length;
					target = launchers[ whichTarget ];
					alive = !target.GetComponentInChildren<Launcher>( ).isDestroyed( );
				}
				
			}while( !alive );
		}
		
		return target;
	}

	/// <summary>
	/// Places 16 slots evenly around the origin, 22.5 degrees apart. Slots 0, 4, 8 and 12 become
	/// launchers at launcherDistance and the other 12 become cities at cityDistance. Slot 0 is at
	/// angle 0, so sin and cos put launcher 0 at (0, 300) on +z; slot 4 is at 90 degrees, which
	/// puts launcher 1 at (300, 0).
	/// </summary>
	private void generateGameBoard( )
	{
		float items = 16;
		int launcherNumber = 0;
		
		for( int i = 0; i < items; ++i )
		{
			float percent = i / ( items );
			float angle = percent * Mathf.PI * 2.0f;
			
			if ( i % 4 == 0 )
			{
				float launcherX = ( Mathf.Sin( angle ) * launcherDistance );
				float launcherZ = ( Mathf.Cos( angle ) * launcherDistance );
				
				GameObject launcher = newLauncher( launcherX, launcherZ, getAmmoInWave( ) );
			
				LineRenderer line = (LineRenderer)launcher.AddComponent("LineRenderer");
				line.material = new Material(Shader.Find("Particles/Additive"));
				line.useWorldSpace = true;
				line.SetWidth(0.25f, 0.25f);
				// The line from the centre to each launcher fades from the controller colour
				// divided by 4, alpha included, at the origin to the full colour at the launcher.
				// launcherNumber runs 0 to 3 in creation order and picks the column.
				line.SetColors( controllerColors[ (int)currentController, launcherNumber ] / 4.0f, controllerColors[ (int)currentController, launcherNumber ] );
				launcherNumber++;
				
				line.SetVertexCount( 2 );
				// Both ends sit 0.1 above y = 0, the height at which newLauncher places launchers.
				line.SetPosition(0, new Vector3(0,0.1f, 0));
				line.SetPosition(1, new Vector3(launcher.transform.position.x,0.1f, launcher.transform.position.z));
			}
			else
			{
				float cityX = ( Mathf.Sin( angle ) * cityDistance );
				float cityZ = ( Mathf.Cos( angle ) * cityDistance );
				
				newCity( cityX, cityZ, cityPopulation );
			}
		}
	}
	
	/// <summary>
	/// Every launcher gets at least as many rounds as the wave has missiles. Wave 1 has 5 missiles,
	/// so the default 50 is used; wave 11 has 55 missiles, so each launcher gets 55.
	/// </summary>
	private int getAmmoInWave( )
	{
		return ( launcherAmmo < getMissilesInWave( ) ? getMissilesInWave( ) : launcherAmmo );
	}

	/// <summary>
	/// missileCountBase plus missileCountIncrease for each wave after the first, truncated to int.
	/// With the defaults, wave 1 has 5 and wave 3 has 15; with gameWave at 0, before the first
	/// wave, this gives 0.
	/// </summary>
	private int getMissilesInWave( )
	{
		return (int) ( missileCountBase + ( gameWave - 1 ) * missileCountIncrease );
	}
	
	private void hideCrosshair( )
	{
		objectCrosshair.SetActive( false );
	}
	
	/// <summary>
	/// Clones the city prefab onto y = 0 at (x, z). The City script is looked up with
	/// GetComponentInChildren, so it may sit on the clone or on a child.
	/// </summary>
	private GameObject newCity( float x, float z, int population )
	{
		GameObject o = (GameObject) Instantiate( objectCity );
		o.transform.position = new Vector3( x, 0.0f, z );
		City city = o.GetComponentInChildren<City>( );
		city.setPopulation( population );
		
		return o;
	}
	
	/// <summary>
	/// Same pattern as newCity, for a launcher and its ammo.
	/// </summary>
	private GameObject newLauncher( float x, float z, int ammo )
	{
		GameObject o = (GameObject) Instantiate( objectLauncher );
		o.transform.position = new Vector3( x, 0.0f, z );
		Launcher launcher = o.GetComponentInChildren<Launcher>( );
		launcher.setAmmo( ammo );
		
		return o;
	}
	
	/// <summary>
	/// Speed grows by missileSpeedIncrease per wave: with the defaults it is 20 on wave 1 and 26 on
	/// wave 3.
	/// </summary>
	private GameObject newMissile( Vector3 start, GameObject target )
	{
		GameObject o = (GameObject) Instantiate( objectMissile );
		o.transform.position = start;
		Missile missile = o.GetComponentInChildren<Missile>( );
		float speed = missileBaseSpeed + ( gameWave - 1 ) * missileSpeedIncrease;
		missile.setSpeed( speed );
		missile.setTarget( target );
		
		return o;
	}

	public void addScoreForMissileHit( )
	{
		gameScore += scoreForMissileHit;
	}
	
	/// <summary>
	/// Moves child under parent but keeps the child's local position, scale and rotation values.
	/// Setting transform.parent on its own keeps the world pose and rewrites those local values, so
	/// they are saved first and restored afterwards.
	/// </summary>
	public void attachChildGameObject( GameObject parent, GameObject child )
	{
		Vector3 position = child.transform.localPosition;
		
		Vector3 scale = child.transform.localScale;
		Vector3 rotate = child.transform.localEulerAngles;
		
		child.transform.parent = parent.transform;
		
		child.transform.localPosition = position;
		child.transform.localScale = scale;
		child.transform.localEulerAngles = rotate;
	}
	
	/// <summary>
	/// When missilesRemaining reaches 0 and no Missile-tagged object is left, state_PLAYING_LEVEL
	/// ends the wave.
	/// </summary>
	public void decrementMissilesRemaining( )
	{
		missilesRemaining--;
	}
	
	/// <summary>
	/// Returns the first object whose name equals child, or child plus the "(Clone)" suffix that
	/// Instantiate adds. The search includes parent itself and its descendants; the result is null
	/// when nothing matches.
	/// </summary>
	public GameObject findChildGameObject( GameObject parent, string child )
	{
		foreach( Transform currentChild in parent.GetComponentsInChildren<Transform>( ) )
		{
			if ( currentChild.gameObject.name == child || currentChild.gameObject.name == child + "(Clone)" )
			{
				return currentChild.gameObject;
			}
		}

		return null;
	}
	
	/// <summary>
	/// A fire press means something different in each state. In attract mode it starts a game; in
	/// START_GAME it steps through the instruction pages; while playing it fires the launcher at
	/// that index in the tag search result. After a wave it starts the next one, even before the
	/// results appear. START_LEVEL and GAME_OVER ignore it.
	/// </summary>
	public void fire( int whichLauncher )
	{
		switch( state )
		{
		case GAME_STATE.ATTRACT_MODE:
			changeState( GAME_STATE.START_GAME );
			break;
			
		case GAME_STATE.START_GAME:
			startGameShowing++;
			break;
			
		case GAME_STATE.PLAYING_LEVEL:
			GameObject[] launchers = GameObject.FindGameObjectsWithTag( "Launcher" );
			launchers[ whichLauncher ].GetComponentInChildren<Launcher>( ).fire( );
			break;
			
		case GAME_STATE.END_LEVEL:
			changeState( GAME_STATE.START_LEVEL );
			break;
		}
	}
	
	/// <summary>
	/// The int overload of Random.Range excludes its upper bound, so the index here runs 0 to 4,
	/// and 0 to 1 for the ground sounds.
	/// </summary>
	public AudioClip getAirExplosionSound( )
	{
		return soundAirExplosions[ Random.Range( 0, soundAirExplosions.Length ) ];
	}
	
	public int getAmmoHitLoss( )
	{
		return launcherAmmoLostOnHit;
	}
	
	public AudioClip getGroundExplosionSound( )
	{
		return soundGroundExplosions[ Random.Range( 0, soundGroundExplosions.Length ) ];
	}

	/// <summary>
	/// True during the first half of each second after resetTimers and false during the second
	/// half.
	/// </summary>
	public bool getHalfSecondTimerOn( )
	{
		return halfSecondTimerOn;
	}
	
	public GUIStyle getHUDStyle( )
	{
		return styleSmallWhiteText;
	}
	
	public GUIStyle getHUDAlertStyle( )
	{
		return styleSmallRedText;
	}
	
	/// <summary>
	/// Returns the largest of the three layout distances; with the defaults of 250, 300 and 500 it
	/// returns 500.
	/// </summary>
	public float getMaximumRange( )
	{
		float dist = ( cityDistance < launcherDistance ? launcherDistance : cityDistance );
		dist = ( entryPointAltitude < dist ? dist : entryPointAltitude );
		
		return dist;
	}
	
	/// <summary>
	/// Whether O, or the S key, counted as down in the latest Update.
	/// </summary>
	public bool getOButtonState( )
	{
		return last_O;
	}
	
	public int getPopulationHitLoss( )
	{
		return cityPopulationLostOnHit;
	}
	
	public float getRocketExplosionSize( )
	{
		return rocketExplosionSize;
	}
	
	public AudioClip getRocketLaunchSound( )
	{
		return soundRocketLaunch;
	}
	
	public Vector2 getScreenSize( )
	{
		return screenSize;
	}
	
	/// <summary>
	/// Anything not tagged City is treated as a launcher, so target must carry one of the two
	/// scripts.
	/// </summary>
	public void hitTarget( GameObject target )
	{
		if ( target.tag == "City" )
		{
			target.GetComponentInChildren<City>( ).hit( );
		}
		else
		{
			target.GetComponentInChildren<Launcher>( ).hit( );
		}
	}
	
	/// <summary>
	/// Update lets the player aim the camera only during a wave's banner, play and results; on the
	/// intro screens the camera is turned by ATTRACT_MODE_doRotator.
	/// </summary>
	public bool isMovementEnabled( )
	{
		return state == GAME_STATE.START_LEVEL
			|| state == GAME_STATE.PLAYING_LEVEL
			|| state == GAME_STATE.END_LEVEL;
	}
	
	public bool isPaused( )
	{
		return currentlyPaused;
	}
	
	public GameObject newCityMeshDestroyed( )
	{
		return (GameObject) Instantiate( objectCityMeshDestroyed );
	}
	
	public GameObject newLauncherMeshDestroyed( )
	{
		return (GameObject) Instantiate( objectLauncherMeshDestroyed );
	}
	
	/// <summary>
	/// willExplode is passed through unchanged; the legend rocket in attract mode is created with
	/// false and then frozen.
	/// </summary>
	public GameObject newRocket( Vector3 start, Vector3 target, bool willExplode )
	{
		GameObject o = (GameObject) Instantiate( objectRocket );
		o.transform.position = start;
		Rocket rocket = o.GetComponentInChildren<Rocket>( );
		rocket.setSpeed( rocketSpeed );
		rocket.setWillExplode( willExplode );
		rocket.setTarget( target );
		
		return o;
	}
	
	public GameObject newCityExplosion( Vector3 start )
	{
		GameObject o = (GameObject) Instantiate( objectCityExplosion );
		o.transform.position = start;
		
		return o;
	}
	
	public GameObject newLauncherExplosion( Vector3 start )
	{
		GameObject o = (GameObject) Instantiate( objectLauncherExplosion );
		o.transform.position = start;
		
		return o;
	}
	
	public GameObject newRocketExplosion( Vector3 start )
	{
		GameObject o = (GameObject) Instantiate( objectRocketExplosion );
		o.transform.position = start;
		
		return o;
	}
	
	public GameObject newMissileExplosion( Vector3 start )
	{
		GameObject o = (GameObject) Instantiate( objectMissileExplosion );
		o.transform.position = start;
		
		return o;
	}
	
	/// <summary>
	/// Called through the listener registered in Awake.
	/// </summary>
	public void OuyaMenuButtonUp( )
	{
		togglePause( );
	}
	
	private void OnDestroy( )
	{
		if ( OuyaSDK.IsOUYA( ) )
		{
			OuyaSDK.unregisterMenuButtonUpListener( this );
		}
	}

	/// <summary>
	/// Plays the clip from a throwaway object at pos and destroys that object after clip.length
	/// seconds. The returned AudioSource goes with it, and state_PLAYING_LEVEL relies on this to
	/// tell when the siren or a music track has ended.
	/// </summary>
	public AudioSource PlayClipAtLocation( AudioClip clip, Vector3 pos )
	{
        GameObject tempGO = new GameObject( "TempAudio" );
        tempGO.transform.position = pos;
        AudioSource aSource = tempGO.AddComponent<AudioSource>( );
        aSource.clip = clip;
		aSource.volume = 1.0f;
		aSource.rolloffMode = AudioRolloffMode.Linear;
        aSource.Play( );
        Destroy( tempGO, clip.length );
		
		return aSource;
    }
	
	/// <summary>
	/// Builds the scaling matrix and styles on the first call. Then, unless the game is paused, it
	/// draws the current state's GUI with the matrix applied and puts GUI.matrix back to identity.
	/// </summary>
	private void OnGUI( )
	{
		if ( styleBigYellowLCD == null )
		{
			float rw = screenSize.x;
			float rh = screenSize.y;
			
			float currentAspectRatio = rw / rh;
			
			float guiScale = 1.0f;
			
			Vector3 pos = Vector3.zero;
			
			// Screens narrower than 4:3 scale by width and centre the canvas vertically; wider
			// ones scale by height and centre it horizontally. At 1280x720 the aspect ratio of
			// 1.78 is above 1.33, so guiScale is 720 / 600 = 1.2, the canvas is 960 wide, and
			// pos.x is (1280 - 960) / 2 = 160.
			if ( currentAspectRatio < ( guiWidth / guiHeight ) )
			{
				guiScale = rw / guiWidth;
				pos.y += ( rh - ( guiHeight * guiScale ) ) * 0.5f;
			}
			else
			{
				guiScale = rh / guiHeight;
				pos.x += ( rw - ( guiWidth * guiScale ) ) * 0.5f;
			}
			
			// Set the GUI matrix prior to GUI drawing.
			guiMatrix = new Matrix4x4();
			guiMatrix.SetTRS( pos, Quaternion.identity, Vector3.one * guiScale );
			
			styleBigYellowLCD = new GUIStyle( "label" );
			styleBigYellowLCD.alignment = TextAnchor.MiddleCenter;
			styleBigYellowLCD.fontSize = 72;
			styleBigYellowLCD.normal.textColor = Color.yellow;
			styleBigYellowLCD.font = fontCharlieDotted;
			
			styleSmallYellowLCD = new GUIStyle( "label" );
			styleSmallYellowLCD.alignment = TextAnchor.UpperLeft;
			styleSmallYellowLCD.fontSize = 32;
			styleSmallYellowLCD.normal.textColor = Color.yellow;
			styleSmallYellowLCD.font = fontCharlieDotted;
			
			styleSmallYellowLCDCentered = new GUIStyle( "label" );
			styleSmallYellowLCDCentered.alignment = TextAnchor.MiddleCenter;
			styleSmallYellowLCDCentered.fontSize = 32;
			styleSmallYellowLCDCentered.normal.textColor = Color.yellow;
			styleSmallYellowLCDCentered.font = fontCharlieDotted;
			
			styleSmallWhiteText = new GUIStyle( "label" );
			styleSmallWhiteText.normal.textColor = Color.white;
			
			styleSmallRedText = new GUIStyle( "label" );
			styleSmallRedText.normal.textColor = Color.red;
			
			styleMenu = new GUIStyle( );
			
			styleMenu.normal.background = (Texture2D) Resources.Load( "MenuBackground" );
			styleMenu.margin = new RectOffset( 25, 25, 25, 25 );
		}
		
		// While paused, no state GUI is drawn at all, which also holds back the state changes made
		// from the GUI pass, such as START_LEVEL to PLAYING_LEVEL.
		if ( !isPaused( ) )
		{
			GUI.matrix *= guiMatrix;

			switch( state )
			{
			case GAME_STATE.ATTRACT_MODE:
				stateGUI_ATTRACT_MODE( );
				break;
			case GAME_STATE.START_GAME:
				stateGUI_START_GAME( );
				break;
			case GAME_STATE.START_LEVEL:
				stateGUI_START_LEVEL( );
				break;
			case GAME_STATE.PLAYING_LEVEL:
				stateGUI_PLAYING_LEVEL( );
				break;
			case GAME_STATE.END_LEVEL:
				stateGUI_END_LEVEL( );
				break;
			case GAME_STATE.GAME_OVER:
				stateGUI_GAME_OVER( );
			break;
			}
			
			GUI.matrix = Matrix4x4.identity;
		}
	}
	
	private void resetCamera( )
	{
		Camera.main.transform.localEulerAngles = Vector3.zero;
	}
	
	/// <summary>
	/// The delay between missiles shrinks by missileIntervalDecrease per wave and stops at 0: it is
	/// 3.0 s on wave 1, 2.0 s on wave 5, and 0 from wave 13 onward.
	/// </summary>
	private void resetMissileInterval( )
	{
		missileInterval = missileIntervalBase - ( gameWave - 1 ) * missileIntervalDecrease;
		missileInterval = missileInterval < 0.0f ? 0.0f : missileInterval;
	}
	
	/// <summary>
	/// Restarts every timer with its flag on, so the first false reading of a flag comes exactly
	/// one period after this call.
	/// </summary>
	private void resetTimers( )
	{
		halfSecondTimer = 0.5f;
		halfSecondTimerOn = true;
		
		oneSecondTimer = 1.0f;
		oneSecondTimerOn = true;
		
		threeSecondTimer = 3.0f;
		threeSecondTimerOn = true;
		
		sixSecondTimer = 6.0f;
		sixSecondTimerOn = true;
		
		twelveSecondTimer = 12.0f;
		twelveSecondTimerOn = true;
	}
	
	private void showCrosshair( )
	{
		objectCrosshair.SetActive( true );
	}
	
	/// <summary>
	/// Loads the prefabs, font and sounds and finds the crosshair and pause menu in the scene. It
	/// then hides the menu, captures the mouse, sets up OuyaInput, colours the crosshair from the
	/// controller type, and finally enters ATTRACT_MODE, which needs everything loaded above.
	/// </summary>
	private void Start( )
	{
		instance = this;
		
		objectRocket = (GameObject) Resources.Load( "Rocket" );
		objectRocketExplosion = (GameObject) Resources.Load( "RocketExplosion" );
		objectCity = (GameObject) Resources.Load( "City" );
		objectCityMeshDestroyed = (GameObject) Resources.Load( "CityMeshDestroyed" );
		objectCityExplosion = (GameObject) Resources.Load( "CityExplosion" );
		objectLauncher = (GameObject) Resources.Load( "Launcher" );
		objectLauncherMeshDestroyed = (GameObject) Resources.Load( "LauncherMeshDestroyed" );
		objectLauncherExplosion = (GameObject) Resources.Load( "LauncherExplosion" );
		objectMissile = (GameObject) Resources.Load( "Missile" );
		objectMissileExplosion = (GameObject) Resources.Load( "MissileExplosion" );

		fontCharlieDotted = (Font) Resources.Load( "charlie_dotted" );
		
        soundAirRaidSiren = (AudioClip) Resources.Load( "Sound/AirRaidSiren" );
		soundRocketLaunch = (AudioClip) Resources.Load( "Sound/Rocket" );
		soundGroundExplosions[ 0 ] = (AudioClip) Resources.Load( "Sound/NearExplosionA" );
		soundGroundExplosions[ 1 ] = (AudioClip) Resources.Load( "Sound/NearExplosionB" );
		soundAirExplosions[ 0 ] = (AudioClip) Resources.Load( "Sound/Explode1" );
		soundAirExplosions[ 1 ] = (AudioClip) Resources.Load( "Sound/Explode2" );
		soundAirExplosions[ 2 ] = (AudioClip) Resources.Load( "Sound/Explode3" );
		soundAirExplosions[ 3 ] = (AudioClip) Resources.Load( "Sound/Explode4" );
		soundAirExplosions[ 4 ] = (AudioClip) Resources.Load( "Sound/Explode5" );
		

		soundIntroMusic = (AudioClip) Resources.Load( "Music/DST-DFear" );
		
		soundLevelMusic[ 0 ] = (AudioClip) Resources.Load( "Music/DST-BlazeOn" );
		soundLevelMusic[ 1 ] = (AudioClip) Resources.Load( "Music/DST-BossRide" );
		soundLevelMusic[ 2 ] = (AudioClip) Resources.Load( "Music/DST-CreepAlong" );
		soundLevelMusic[ 3 ] = (AudioClip) Resources.Load( "Music/DST-DarkFuture" );
		soundLevelMusic[ 4 ] = (AudioClip) Resources.Load( "Music/DST-Darko(Boss)" );
		soundLevelMusic[ 5 ] = (AudioClip) Resources.Load( "Music/DST-DarkSeid" );
		
		objectCrosshair = GameObject.Find( "Crosshair" );
		
		objectPauseMenu = GameObject.Find( "PauseMenu" );
		
		NGUITools.SetActive( objectPauseMenu, false );
		
		Screen.lockCursor = true;
		Screen.showCursor = false;
		
		// The controller type is read only here, after one scan, so the colours and instruction
		// text follow the controller present at startup.
		OuyaInput.SetEditorPlatform( editorWorkPlatform );
		OuyaInput.SetContiniousScanning( continiousScan );
		OuyaInput.SetDeadzone( deadzoneType, deadzone );
		OuyaInput.SetTriggerTreshold( triggerTreshold );
		OuyaInput.UpdateControllers( );
		
		currentController = OuyaInput.GetControllerType( player );
		
		// The arms use columns 0 to 3 of the controller's row, the same columns generateGameBoard
		// gives to launchers 0 to 3.
		findChildGameObject( objectCrosshair, "Top" ).GetComponent<LineRenderer>( ).SetColors( controllerColors[ (int) currentController, 0 ], controllerColors[ (int) currentController, 0 ] );
		findChildGameObject( objectCrosshair, "Right" ).GetComponent<LineRenderer>( ).SetColors( controllerColors[ (int) currentController, 1 ], controllerColors[ (int) currentController, 1 ] );
		findChildGameObject( objectCrosshair, "Bottom" ).GetComponent<LineRenderer>( ).SetColors( controllerColors[ (int) currentController, 2 ], controllerColors[ (int) currentController, 2 ] );
		findChildGameObject( objectCrosshair, "Left" ).GetComponent<LineRenderer>( ).SetColors( controllerColors[ (int) currentController, 3 ], controllerColors[ (int) currentController, 3 ] );

		changeState( GAME_STATE.ATTRACT_MODE );
	}
	
	private bool currentlyPaused = false;
	
	/// <summary>
	/// Pausing sets timeScale to 0, which freezes everything driven by Time.deltaTime, including
	/// the blink timers. It also pauses all audio and shows the pause menu; the cursor is freed
	/// only off OUYA. Resuming undoes all of this and always locks the cursor again.
	/// </summary>
	public void togglePause( )
	{
		if ( !currentlyPaused )
		{
			currentlyPaused = true;
			Time.timeScale = 0.0f;
			AudioListener.pause = true;
			if ( !OuyaSDK.IsOUYA( ) )
			{
				Screen.lockCursor = false;
				Screen.showCursor = true;
			}
			NGUITools.SetActive( objectPauseMenu, true );
		}
		else
		{
			currentlyPaused = false;
			Time.timeScale = 1.0f;
			AudioListener.pause = false;
			Screen.lockCursor = true;
			Screen.showCursor = false;
			NGUITools.SetActive( objectPauseMenu, false );
		}
	}

	/// <summary>
	/// Runs every frame, paused or not: advance the timers, run the state's logic, read input, aim
	/// the camera, fire on button release, handle pause, and keep the crosshair centred.
	/// </summary>
	private void Update( )
	{
		///////////////////////////////////////////////////////////////////
		// TIMING
		///////////////////////////////////////////////////////////////////
		
		halfSecondTimer -= Time.deltaTime;
		
		// Only halfSecondTimer counts real time. Each longer timer drops by the reset value of the
		// one below it when that one wraps, so oneSecondTimer loses 0.5 per half second,
		// threeSecondTimer loses 1 per second, sixSecondTimer 3 and twelveSecondTimer 6. Each flag
		// therefore flips after its own period; threeSecondTimerOn, for example, goes false on the
		// sixth half-second wrap. Any time past zero is dropped at each wrap.
		if ( halfSecondTimer <= 0.0f )
		{
			halfSecondTimer = 0.5f;
			halfSecondTimerOn = !halfSecondTimerOn;
			
			oneSecondTimer -= halfSecondTimer;
			
			if ( oneSecondTimer <= 0.0f )
			{
				oneSecondTimer = 1.0f;
				oneSecondTimerOn = !oneSecondTimerOn;

				threeSecondTimer -= oneSecondTimer;

				if ( threeSecondTimer <= 0.0f )
				{
					threeSecondTimer = 3.0f;
					threeSecondTimerOn = !threeSecondTimerOn;

					sixSecondTimer -= threeSecondTimer;

					if ( sixSecondTimer <= 0.0f )
					{
						sixSecondTimer = 6.0f;
						sixSecondTimerOn = !sixSecondTimerOn;

						twelveSecondTimer -= sixSecondTimer;
						
						if ( twelveSecondTimer <= 0.0f )
						{
							twelveSecondTimer = 12.0f;
							twelveSecondTimerOn = !twelveSecondTimerOn;
						}
					}
				}
			}
		}
		
		///////////////////////////////////////////////////////////////////////////////
		// State logic
		///////////////////////////////////////////////////////////////////////////////
		
		switch( state )
		{
		case GAME_STATE.ATTRACT_MODE:
			state_ATTRACT_MODE( );
			break;
		case GAME_STATE.START_GAME:
			state_START_GAME( );
			break;
		case GAME_STATE.START_LEVEL:
			state_START_LEVEL( );
			break;
		case GAME_STATE.PLAYING_LEVEL:
			state_PLAYING_LEVEL( );
			break;
		case GAME_STATE.END_LEVEL:
			state_END_LEVEL( );
			break;
		case GAME_STATE.GAME_OVER:
			state_GAME_OVER( );
			break;
		}
		
		///////////////////////////////////////////////////////////////////////////////
		// Generic game controls
		///////////////////////////////////////////////////////////////////////////////
		
		OuyaInput.UpdateControllers( );
		
		Vector2 look = OuyaInput.GetJoystick( OuyaJoystick.LeftStick, player );
		
		// Controller buttons report whether they are held, but GetKeyDown is true only on the
		// frame a key goes down, so a key yields its release edge on the frame after the press.
		bool o = OuyaInput.GetButton( OuyaButton.O, player ) || Input.GetKeyDown( KeyCode.S );
		bool u = OuyaInput.GetButton( OuyaButton.U, player ) || Input.GetKeyDown( KeyCode.A );
		bool y = OuyaInput.GetButton( OuyaButton.Y, player ) || Input.GetKeyDown( KeyCode.W );
		bool a = OuyaInput.GetButton( OuyaButton.A, player ) || Input.GetKeyDown( KeyCode.D );
		// SYSTEM, START or Escape serve as the pause button.
		bool system = OuyaInput.GetButton( OuyaButton.SYSTEM, player ) || OuyaInput.GetButton( OuyaButton.START, player ) || Input.GetKeyDown( KeyCode.Escape );
		
		// If the player releases a button, then fire the launcher.
		bool fireO = !o && last_O;
		bool fireU = !u && last_U;
		bool fireY = !y && last_Y;
		bool fireA = !a && last_A;
		bool pauseButton = !system && last_System;
		
		// These are stored even while paused, so a button released during a pause is used up there
		// and fires nothing afterwards.
		last_O = o;
		last_U = u;
		last_Y = y;
		last_A = a;
		last_System = system;
		
		if ( !isPaused( ) )
		{
			if ( isMovementEnabled( ) )
			{
				// Yaw is read from the camera so that a yaw set elsewhere, such as by resetCamera,
				// carries over. Local Euler angles read back between 0 and 360, which is inside
				// the -360 to 360 clamp.
				rotationX = Camera.main.transform.localEulerAngles.y;
			
				rotationX += look.x * joystickSensitivityX;
				rotationY += look.y * joystickSensitivityY;
			
				rotationX += Input.GetAxis( "Mouse X" ) * mouseSensitivityX;
				rotationY += Input.GetAxis( "Mouse Y" ) * mouseSensitivityY;
			
				rotationX = Mathf.Clamp( rotationX, minimumX, maximumX );
				rotationY = Mathf.Clamp( rotationY, minimumY, maximumY );
				
				// Pitch is negated because a positive X rotation tilts the camera down, so a
				// positive look.y makes the camera look up.
				Camera.main.transform.localEulerAngles = new Vector3( -rotationY, rotationX, 0 );
			}
		
			// Y, A, O and U, or W, D, S and A on the keyboard, fire launchers 0 to 3 in that
			// order.
			if ( fireY )
			{	
				fire( 0 );
			}
			
			if ( fireA )
			{	
				fire( 1 );
			}
			
			if ( fireO )
			{	
				fire( 2 );
			}
			
			if ( fireU )
			{	
				fire( 3 );
			}
		}
		
		///////////////////////////////////////////////////////////////////////////////
		// Pause toggle
		///////////////////////////////////////////////////////////////////////////////
		
		if ( pauseButton )
		{
			// This sits outside the paused check so the same button also resumes the game.
			togglePause( );
		}
		
		if ( Input.GetKeyDown( "=" ) )
		{
			Application.CaptureScreenshot( "SDI3D-shot.png" );
		}
		
		// The crosshair is kept 30 units in front of the screen centre. Its roll is set to the
		// camera yaw, so the four coloured arms turn as the view turns.
		objectCrosshair.transform.position = Camera.main.ScreenToWorldPoint( new Vector3( screenSize.x / 2, screenSize.y / 2, 30.0f ) );
		objectCrosshair.transform.localEulerAngles = new Vector3( Camera.main.transform.localEulerAngles.x, Camera.main.transform.localEulerAngles.y, Camera.main.transform.localEulerAngles.y );
	}
	
	/// <summary>
	/// Destroys the four legend models; attract mode and START_GAME both create them and remove
	/// them on exit.
	/// </summary>
	private void ATTRACT_MODE_cleanUpInstructions( )
	{
		Destroy( attractModeRocket );
		Destroy( attractModeMissile );
		Destroy( attractModeCity );
		Destroy( attractModeLauncher );
	}
	
	/// <summary>
	/// Puts each legend model at its stored screen spot, attractModeObjectDistance in front of the
	/// camera, and spins it about its local up axis. The spots come from
	/// ATTRACT_MODE_displayInstructionsGUI in an earlier GUI pass.
	/// </summary>
	private void ATTRACT_MODE_displayInstructions( )
	{
		attractModeRocket.transform.position = Camera.main.ScreenToWorldPoint( new Vector3( attractModeRocketScreenPosition.x, attractModeRocketScreenPosition.y, attractModeObjectDistance ) );
		attractModeRocket.transform.RotateAroundLocal( new Vector3( 0, 1, 0 ), ( 5.0f ) * Time.deltaTime );
		
		attractModeMissile.transform.position = Camera.main.ScreenToWorldPoint( new Vector3( attractModeMissileScreenPosition.x, attractModeMissileScreenPosition.y, attractModeObjectDistance ) );
		attractModeMissile.transform.RotateAroundLocal( new Vector3( 0, 1, 0 ), ( -5.0f ) * Time.deltaTime );
		
		attractModeCity.transform.position = Camera.main.ScreenToWorldPoint( new Vector3( attractModeCityScreenPosition.x, attractModeCityScreenPosition.y, attractModeObjectDistance ) );
		attractModeCity.transform.RotateAroundLocal( new Vector3( 0, 1, 0 ), ( 3.0f ) * Time.deltaTime );
		
		attractModeLauncher.transform.position = Camera.main.ScreenToWorldPoint( new Vector3( attractModeLauncherScreenPosition.x, attractModeLauncherScreenPosition.y, attractModeObjectDistance ) );
		attractModeLauncher.transform.RotateAroundLocal( new Vector3( 0, 1, 0 ), ( -5.0f ) * Time.deltaTime );
	}
	
	/// <summary>
	/// Draws the legend text and works out where the four models go. The text is measured three
	/// times: the heading alone gives one line's height, the text through the paragraph gives where
	/// the legend rows begin, and the full text sets the centred label.
	/// </summary>
	private void ATTRACT_MODE_displayInstructionsGUI( )
	{
		string text = "Mission Directive:   Protect your cities!";
		
		Vector2 heading = styleSmallYellowLCD.CalcSize( new GUIContent( text ) );
		
		text += "\n\nUse your rocket launchers to shoot down incoming\n";
		text += "enemy missiles.  You have four launchers with\n";
		text += "limited ammunition surrounding your territory.\n\n";
		text += "Use them carefully!\n\n\n";
		
		Vector2 instructions1 = styleSmallYellowLCD.CalcSize( new GUIContent( text ) );
		
		text += "   - Friendly Rocket:\n\n";
		text += "   - Enemy Missile:\n\n";
		text += "   - City:\n\n";
		text += "   - Rocket Launcher:";
		
		Vector2 objects = styleSmallYellowLCD.CalcSize( new GUIContent( text ) );
		
		
		Rect txtRect = new Rect( guiWidth / 2 - objects.x / 2, guiHeight / 2 - objects.y / 2, guiWidth, guiHeight );
		GUI.Label( txtRect, text, styleSmallYellowLCD );
		
		// baseObjectHeight lands about half a line into the first legend row; each later row is
		// 1.7 heading heights further down.
		float baseObjectHeight = ( txtRect.y + instructions1.y - ( heading.y / 2 ) );
		float spaceBetweenObjects = 1.7f;
		
		// y is flipped inside the 800x600 canvas before GUIToScreenPoint applies the GUI matrix.
		// Because the letterbox margin m is the same above and below, this gives the bottom-up y
		// that ScreenToWorldPoint needs: m + s(600 - y) equals the screen height minus (m + s y).
		attractModeRocketScreenPosition = GUIUtility.GUIToScreenPoint( new Vector2( guiWidth / 2.0f, guiHeight - ( baseObjectHeight ) ) );
		attractModeMissileScreenPosition = GUIUtility.GUIToScreenPoint( new Vector2( guiWidth / 2.0f, guiHeight - ( baseObjectHeight + ( heading.y * spaceBetweenObjects ) ) ) );
		attractModeCityScreenPosition = GUIUtility.GUIToScreenPoint( new Vector2( guiWidth / 2.0f, guiHeight - ( baseObjectHeight + ( heading.y * spaceBetweenObjects * 2 ) + 10 ) ) );
		attractModeLauncherScreenPosition = GUIUtility.GUIToScreenPoint( new Vector2( guiWidth / 2.0f, guiHeight - ( baseObjectHeight + ( heading.y * spaceBetweenObjects * 3 ) ) ) );
	}
	
	/// <summary>
	/// Turns the camera at 4 degrees per second by lowering the yaw, and wraps values below 0 back
	/// into the 0 to 360 range.
	/// </summary>
	private void ATTRACT_MODE_doRotator( )
	{
		Camera.main.transform.localEulerAngles = new Vector3( 0, attractModeRotator, 0 );
		attractModeRotator -= Time.deltaTime * 4.0f;
		if ( attractModeRotator < 0 )
		{
			attractModeRotator += 360.0f;
		}
	}
	
	private void ATTRACT_MODE_hideInstructions( )
	{
		attractModeRocket.transform.position = attractModeObjectHiddenPosition;
		attractModeMissile.transform.position = attractModeObjectHiddenPosition;
		attractModeCity.transform.position = attractModeObjectHiddenPosition;
		attractModeLauncher.transform.position = attractModeObjectHiddenPosition;
	}
	
	/// <summary>
	/// Builds the four legend models at the hidden point, shrunk and made inert. The rocket and
	/// missile get speed 0 and no smoke. The missile's tag is cleared so Missile-tag searches skip
	/// it. The city and launcher get 1 population or ammo and no HUD, and their mesh children are
	/// moved onto the parent's origin.
	/// </summary>
	private void ATTRACT_MODE_prepareInstructions( )
	{
		attractModeRocket = newRocket( attractModeObjectHiddenPosition, new Vector3( 3000, 3000, 3000 ), false );
		attractModeRocket.GetComponentInChildren<Rocket>( ).setSpeed( 0 );
		attractModeRocket.GetComponentInChildren<Rocket>( ).stopSmoke( );
		attractModeRocket.transform.localScale = attractModeObjectScale;
		
		// The missile is aimed at the scene object named Sun, but at speed 0 it never moves.
		attractModeMissile = newMissile( attractModeObjectHiddenPosition, GameObject.Find( "Sun" ) );
		attractModeMissile.GetComponentInChildren<Missile>( ).setSpeed( 0 );
		attractModeMissile.GetComponentInChildren<Missile>( ).stopSmoke( );
		attractModeMissile.transform.localScale = attractModeObjectScale;
		attractModeMissile.tag = "Untagged";
		
		// The hidden point's x and y are passed as the x and z, so the city and launcher start at
		// (2000, 0, 2000) until they are shown or hidden.
		attractModeCity = newCity( attractModeObjectHiddenPosition.x, attractModeObjectHiddenPosition.y, 1 );
		attractModeCity.transform.localScale = attractModeObjectScale;
		findChildGameObject( attractModeCity, "CityMesh" ).transform.localPosition = Vector3.zero;
		attractModeCity.GetComponentInChildren<City>( ).setHUD( false );
		
		attractModeLauncher = newLauncher( attractModeObjectHiddenPosition.x, attractModeObjectHiddenPosition.y, 1 );
		attractModeLauncher.transform.localScale = attractModeObjectScale;
		findChildGameObject( attractModeLauncher, "LauncherMesh" ).transform.localPosition = Vector3.zero;
		attractModeLauncher.GetComponentInChildren<Launcher>( ).setHUD( false );
	}

	/// <summary>
	/// Resets the rotator and the intro page and builds the legend models plus a board to show
	/// behind the titles. It also hides the crosshair, faces the camera forward and restarts the
	/// timers, so the title page runs its full six seconds.
	/// </summary>
	private void stateEnter_ATTRACT_MODE( )
	{
		attractModeRotator = 0.0f;
		attractModeShowing = 0;
		
		ATTRACT_MODE_prepareInstructions( );
		
		generateGameBoard( );
		
		hideCrosshair( );
		
		resetCamera( );
		
		resetTimers( );
	}
	
	/// <summary>
	/// The models are shown only on the instructions page while its twelve-second flag is on; at
	/// all other times they are parked at the hidden point.
	/// </summary>
	private void state_ATTRACT_MODE( )
	{
		ATTRACT_MODE_doRotator( );
		
		if ( twelveSecondTimerOn && attractModeShowing == 1 && !isPaused( ) )
		{
			ATTRACT_MODE_displayInstructions( );
		}
		else
		{
			ATTRACT_MODE_hideInstructions( );
		}
	}
	
	/// <summary>
	/// The pages cycle: title for 6 s, instructions for 12 s, credits for 6 s, then back to the
	/// title. Each page ends the first time its flag reads false, and resetTimers starts the next
	/// page's count. The checks are separate ifs, so after a switch the next page is drawn in the
	/// same pass.
	/// </summary>
	private void stateGUI_ATTRACT_MODE( )
	{
		if ( attractModeShowing == 0 )
		{
			if ( sixSecondTimerOn )
			{
				GUI.Label( guiRect, "S.D.I.  3D\n\n", styleBigYellowLCD );
			
				// The prompt blinks every half second inside the six-second title window.
				if ( halfSecondTimerOn )
				{
					GUI.Label( guiRect, "\n\nPress  Fire  to  Start!", styleBigYellowLCD );
				}
				
				string copyright = "Copyright 2013 Jane Doe - Example Studios";
		
				Vector2 textSize = styleSmallYellowLCD.CalcSize( new GUIContent( copyright ) );
				Rect copyRect = new Rect( guiWidth / 2 - textSize.x / 2, guiHeight - textSize.y, guiWidth, guiHeight );
				GUI.Label( copyRect, copyright, styleSmallYellowLCD );
			}
			else
			{
				attractModeShowing = 1;
				resetTimers( );
			}
		}
		
		if ( attractModeShowing == 1 )
		{
			if ( twelveSecondTimerOn )
			{
				ATTRACT_MODE_displayInstructionsGUI( );
			}
			else
			{
				attractModeShowing = 2;
				resetTimers( );
			}
		}

		if ( attractModeShowing == 2 )
		{
			if ( sixSecondTimerOn )
			{
				string text = "CREDITS\n\n\n";
				text += "Design & Programming:  Jane Doe\n\n";
				text += "Music:  DST  @  http://music.example\n\n\n\n";
				text += "2013  Example  Studios  -  http://studio.example";
				
				GUI.Label( guiRect, text, styleSmallYellowLCDCentered );
			}
			else
			{
				attractModeShowing = 0;
				resetTimers( );
			}
		}
	}
	
	private void stateExit_ATTRACT_MODE( )
	{
		destroyGameBoard( );
		
		ATTRACT_MODE_cleanUpInstructions( );
	}
	
	/// <summary>
	/// Builds a new board, since the attract one was removed by stateExit_ATTRACT_MODE just before.
	/// It then clears the score and music index, creates the legend models again and starts the
	/// intro music.
	/// </summary>
	private void stateEnter_START_GAME( )
	{
		generateGameBoard( );
		
		gameScore = 0;
		currentLevelMusic = 0;
		startGameShowing = 0;
		
		ATTRACT_MODE_prepareInstructions( );
		
		startGameMusic = PlayClipAtLocation( soundIntroMusic, Vector3.zero );
	}
	
	/// <summary>
	/// On page 0 the legend models are shown; on page 1, or while paused, they are hidden; on page
	/// 2 the first wave begins.
	/// </summary>
	private void state_START_GAME( )
	{
		ATTRACT_MODE_doRotator( );
		
		if ( startGameShowing == 0 && !isPaused( ) )
		{
			ATTRACT_MODE_displayInstructions( );
		}

		if ( startGameShowing == 1 || isPaused( ) )
		{
			ATTRACT_MODE_hideInstructions( );
		}
		
		if ( startGameShowing == 2 )
		{
			changeState( GAME_STATE.START_LEVEL );
		}
	}
	
	/// <summary>
	/// The blinking prompt sits in the bottom-right corner of the canvas, and page 1's text depends
	/// on the controller type read in Start.
	/// </summary>
	private void stateGUI_START_GAME( )
	{
		if ( halfSecondTimerOn )
		{
			string start = "Press  Fire!";
			
			Vector2 textSize = styleSmallYellowLCD.CalcSize( new GUIContent( start ) );
			Rect startRect = new Rect( guiWidth - textSize.x, guiHeight - textSize.y, textSize.x, textSize.y );
			GUI.Label( startRect, start, styleSmallYellowLCDCentered );
		}
		
		if ( startGameShowing == 0 )
		{
			ATTRACT_MODE_displayInstructionsGUI( );
		}
		
		if ( startGameShowing == 1 )
		{
			string controlName = "button";
			
			string secondPart = "Detailed  Instructions\n\n\n";
			
			// Unknown and None share the keyboard-and-mouse text and call the controls keys
			// instead of buttons.
			switch( currentController )
			{
			case OuyaControllerType.Unknown:
			case OuyaControllerType.None:
				secondPart += "Use your mouse or trackpad to aim\nand the W, A, S, and D keys to fire.";
				controlName = "key";
				break;
			case OuyaControllerType.Ouya:
				secondPart += "Use the left analog stick or touchpad to aim\nand the O, U, Y, and A buttons to fire.";
				break;
			case OuyaControllerType.XBox360:
				secondPart += "Use the left analog stick to aim\nand the A, B, X, and Y buttons to fire.";
				break;
			case OuyaControllerType.PS3:
				secondPart += "Use the left analog stick to aim\nand the SQUARE, TRIANGLE, CIRCLE, and X buttons to fire.";
				break;
			default:
				secondPart += "Use the left analog stick to aim\nand the face buttons to fire.";
				break;
			}
			
			secondPart += "\n\nThe colored lines leading to each launcher\n";
			secondPart += "correspond to the " + controlName + " used to fire it.\n\n";
			secondPart += "The colors of the crosshair represent the relative\n";
			secondPart += "position of each launcher to the current view.\n\n";
			secondPart += "Cities and launchers in immediate danger will be\n";
			secondPart += "marked with red directional ticks.  Protect them!";

			Vector2 textSize = styleSmallYellowLCD.CalcSize( new GUIContent( secondPart ) );
			Rect secondPartRect = new Rect( guiWidth / 2 - textSize.x / 2, guiHeight / 2 - textSize.y / 2, textSize.x, textSize.y );
			GUI.Label( secondPartRect, secondPart, styleSmallYellowLCDCentered );
		}
	}
	
	/// <summary>
	/// Sets gameWave to 0 so that entering START_LEVEL makes it wave 1, removes the legend models,
	/// and stops the intro music if its object still exists.
	/// </summary>
	private void stateExit_START_GAME( )
	{
		gameWave = 0;
		
		ATTRACT_MODE_cleanUpInstructions( );
		
		if ( startGameMusic != null )
		{
			startGameMusic.Stop( );
		}
	}
	
	/// <summary>
	/// Starts a wave: the timers restart for the three-second banner, the wave number rises, the
	/// missile budget and spawn delay are set from it, and the siren plays. Level music waits in
	/// state_PLAYING_LEVEL until the siren's object is gone.
	/// </summary>
	private void stateEnter_START_LEVEL( )
	{
		resetTimers( );

		gameWave++;
		missilesRemaining = getMissilesInWave( );
		resetMissileInterval( );
		
		startLevelAirRaidSound = PlayClipAtLocation( soundAirRaidSiren, Vector3.zero );
	}
	
	private void state_START_LEVEL( )
	{
	}
	
	/// <summary>
	/// Shows the banner for three seconds, then switches to PLAYING_LEVEL from inside the GUI pass.
	/// </summary>
	private void stateGUI_START_LEVEL( )
	{
		if ( threeSecondTimerOn )
		{
			GUI.Label( guiRect, "Wave  " + gameWave + ".   Get  Ready!", styleBigYellowLCD );
		}
		else
		{
			changeState( GAME_STATE.PLAYING_LEVEL );
		}
	}
	
	private void stateExit_START_LEVEL( )
	{
	}
	
	/// <summary>
	/// Shows the crosshair and sets every surviving launcher to getAmmoInWave, so unused rounds
	/// from the last wave are replaced rather than added to.
	/// </summary>
	private void stateEnter_PLAYING_LEVEL( )
	{
		showCrosshair( );
		
		GameObject[] launchers = GameObject.FindGameObjectsWithTag( "Launcher" );
		foreach( GameObject launcher in launchers )
		{
			Launcher launcherScript = launcher.GetComponentInChildren<Launcher>( );
			if ( !launcherScript.isDestroyed( ) )
			{
				launcherScript.setAmmo( getAmmoInWave( ) );
			}
		}
	}
	
	/// <summary>
	/// At most one missile spawns per frame, and only when the delay has run out and the number of
	/// live Missile-tagged objects is below missilesRemaining.
	/// </summary>
	private void state_PLAYING_LEVEL( )
	{
		missileInterval -= Time.deltaTime;
		
		GameObject[] missiles = GameObject.FindGameObjectsWithTag( "Missile" );
		
			if ( missiles.Length < missilesRemaining && missileInterval <= 0.0f )
			{
			
				resetMissileInterval( );
				
				GameObject target = findTarget( );
				Vector3 entry = findEntryPoint( );
				newMissile( entry, target );
				// Read again so the end-of-wave check below counts the missile just created.
				missiles = GameObject.FindGameObjectsWithTag( "Missile" );
				
			}
		
		// This check and the game-over check can both pass in the same frame; END_LEVEL is then
		// entered, scored and exited straight away on the way to GAME_OVER.
		if ( missilesRemaining == 0 && missiles.Length == 0 )
		{
			changeState( GAME_STATE.END_LEVEL );
		}
		
		// Counts cities that are not destroyed, not people; launchers alone do not keep the game
		// going.
		int populationRemaining = 0;
		
		GameObject[] cities = GameObject.FindGameObjectsWithTag( "City" );
		
		foreach( GameObject city in cities )
		{
			if ( !city.GetComponentInChildren<City>( ).isDestroyed( ) )
			{
				populationRemaining++;
			}
		}
		
		if ( populationRemaining == 0 )
		{
			changeState( GAME_STATE.GAME_OVER );
		}
		
		// Starts the current track once the siren's object is gone and no track is playing. When a
		// track ends its object is destroyed and the reference reads null, so the same track
		// starts again, looping until the wave ends.
		if ( startLevelAirRaidSound == null && playingLevelMusic == null )
		{
			playingLevelMusic = PlayClipAtLocation( soundLevelMusic[ currentLevelMusic ], Vector3.zero );
			playingLevelMusic.volume = 0.5f;
		}
	}
	
	/// <summary>
	/// Each city and launcher tagged as in danger gets a red tick at the edge of the view, on the
	/// side towards it from where the camera looks.
	/// </summary>
	private void stateGUI_PLAYING_LEVEL( )
	{
		GameObject[] warnings = GameObject.FindGameObjectsWithTag( "Warning" );
		foreach( GameObject warning in warnings )
		{
			Vector3 view = Camera.main.WorldToViewportPoint( warning.transform.position );
			
			// Behind the camera the projection is mirrored, so the direction is turned round.
			float dx = ( view.z < 0 ? 0.5f - view.x : view.x - 0.5f );
			float dy = ( view.z < 0 ? 0.5f - view.y : view.y - 0.5f );
			// reach scales the direction so its larger part becomes 0.5, which puts the tick on
			// the edge of the view. For dx 0.1 and dy 0.05, reach is 5: x lands at the right edge,
			// y a quarter of the way down, and the tick is >.
			float reach = 0.5f / Mathf.Max( Mathf.Abs( dx ), Mathf.Abs( dy ) );
			string tick = ( Mathf.Abs( dx ) > Mathf.Abs( dy ) ? ( dx > 0 ? ">" : "<" ) : ( dy > 0 ? "^" : "v" ) );
			
			Vector2 size = getHUDAlertStyle( ).CalcSize( new GUIContent( tick ) );
			// Scaling by the canvas size minus the tick size keeps the whole tick on the canvas at
			// both edges.
			Rect tickRect = new Rect( ( 0.5f + dx * reach ) * ( guiWidth - size.x ), ( 0.5f - dy * reach ) * ( guiHeight - size.y ), size.x, size.y );
			GUI.Label( tickRect, tick, getHUDAlertStyle( ) );
		}
	}
	
	private void stateExit_PLAYING_LEVEL( )
	{
		hideCrosshair( );
	}
	
	/// <summary>
	/// Adds the wave bonus, scoreSurvivorBonus for each person left in every city, and
	/// scoreAmmoBonus for each round left in every launcher. With the defaults, 12 cities of 50 and
	/// 4 launchers with 40 rounds each give 250 + 600 + 480 = 1330.
	/// </summary>
	private void stateEnter_END_LEVEL( )
	{
		gameScore += scoreForWaveCleared;
		
		GameObject[] cities = GameObject.FindGameObjectsWithTag( "City" );
		
		foreach( GameObject city in cities )
		{
			gameScore += city.GetComponentInChildren<City>( ).getPopulation( ) * scoreSurvivorBonus;
		}
		
		GameObject[] launchers = GameObject.FindGameObjectsWithTag( "Launcher" );
		
		foreach( GameObject launcher in launchers )
		{
			gameScore += launcher.GetComponentInChildren<Launcher>( ).getAmmo( ) * scoreAmmoBonus;
		}
		
		resetTimers( );
		
		endLevelTimerFired = false;
	}
	
	private void state_END_LEVEL( )
	{
	}
	
	/// <summary>
	/// Results appear once oneSecondTimerOn first goes false, one second after entry, and then
	/// stay; the Congratulations line blinks every half second.
	/// </summary>
	private void stateGUI_END_LEVEL( )
	{
		if ( !oneSecondTimerOn )
		{
			endLevelTimerFired = true;
		}
		
		if ( endLevelTimerFired )
		{
			if ( halfSecondTimerOn )
			{
				GUI.Label( guiRect, "\nCongratulations!\n\n\n\n", styleBigYellowLCD );
			}
			
			GUI.Label( guiRect, "Wave  " + gameWave + "  Complete!\n\n\nScore:  " + gameScore + "\n\nPress  Fire.", styleBigYellowLCD );
		}
	}
	
	/// <summary>
	/// Stops the level music and moves to the next of the six tracks, wrapping to 0 after the last.
	/// </summary>
	private void stateExit_END_LEVEL( )
	{
		if ( playingLevelMusic != null )
		{
			playingLevelMusic.Stop( );
			playingLevelMusic = null;
		}
		
		currentLevelMusic++;
		if ( currentLevelMusic >= soundLevelMusic.Length )
		{
			currentLevelMusic = 0;
		}
	}
	
	/// <summary>
	/// Clears missiles and rockets in flight but leaves explosions and the ruined board on screen,
	/// and restarts the timers for the six-second game-over display.
	/// </summary>
	private void stateEnter_GAME_OVER( )
	{
		GameObject[] missiles = GameObject.FindGameObjectsWithTag( "Missile" );
		foreach( GameObject missile in missiles )
		{
			Destroy( missile );
		}
		
		GameObject[] rockets = GameObject.FindGameObjectsWithTag( "Rocket" );
		foreach( GameObject rocket in rockets )
		{
			Destroy( rocket );
		}
	
		resetTimers( );
	}
	
	/// <summary>
	/// Returns to attract mode the first time sixSecondTimerOn reads false.
	/// </summary>
	private void state_GAME_OVER( )
	{
		if ( !sixSecondTimerOn )
		{
			changeState( GAME_STATE.ATTRACT_MODE );
		}
	}
	
	private void stateGUI_GAME_OVER( )
	{
		GUI.Label( guiRect, "GAME  OVER\n\nFinal Score:  " + gameScore, styleBigYellowLCD );
	}
	
	/// <summary>
	/// Removes leftover explosions and the board and stops the level music, which keeps playing
	/// through game over because this path does not pass through stateExit_END_LEVEL.
	/// </summary>
	private void stateExit_GAME_OVER( )
	{
		GameObject[] explosions = GameObject.FindGameObjectsWithTag( "Explosion" );
		foreach( GameObject explosion in explosions )
		{
			Destroy( explosion );
		}
		
		destroyGameBoard( );
		
		if ( playingLevelMusic != null )
		{
			playingLevelMusic.Stop( );
			playingLevelMusic = null;
		}
	}
}
