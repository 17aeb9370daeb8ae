using UnityEngine;

//attach to items that have a light component. controls light flickering.
[AddComponentMenu("Darkwood/Item Light")]
public class ItemLight : MonoBehaviourExt
{

    /// <summary>
    /// Light2D this item drives; found under a child named "Light" or created from the "Light"
    /// prefab in Awake, so it is null only if neither carries a Light2D.
    /// </summary>
    public Light2D light;
    private tk2dSprite flare;
    public float lightIntensity = 1.0f;
    public float destLightIntensity;
    private bool flickering;
    private float maxFlickerIntensity;
    private float flickerStrength;
    private float currentFlickerIntensity;
    private float timeStartedFlickering;
    private float flickerLength;
    private float flickerSpeed;
    public bool poweringDown;
    public bool lowPower;
    private Color flareOriginalColor;

    private float minFlickerInterval = 40;
    private float maxFlickerInterval = 120;

    /// <summary>
    /// Runs the lookup before any flicker routine starts, because every flicker method and Update
    /// dereference light.
    /// </summary>
    private void Awake()
    {
        //set initial light intensity
        destLightIntensity = lightIntensity;
        Transform child = this.transform.Find("Light");
        if (child == null)
        {
            light = Core.AddPrefab("Light", Vector3.zero, this.transform.rotation, this.gameObject, false).GetComponent<Light2D>();
        }
        else
        {
            light = child.GetComponent<Light2D>();
        }
        if (light != null)
        {
            light.lightsPlayer = true;
            Transform flareChild = light.transform.Find("LightFlare");
            if (flareChild != null)
            {
                flare = flareChild.gameObject.GetComponent<tk2dSprite>();
                flareOriginalColor = flare.color;
            }
            // Ambient faint flicker every 40 to 120 seconds, scheduled only when a light was
            // found.
            startRoutine(miniMiniFlicker, minFlickerInterval, maxFlickerInterval, true);
        }
        // Keeps the flare's world rotation fixed at 90 degrees on X each second, whatever the
        // item's own rotation.
        startRoutine(setFlareRotation, 1, true);
    }

    private void Start()
    {

    }

    void OnEnable()
    {
        setFlareRotation();
    }

    //set off a certain kind of flickering
    public void turnOnFlicker()
    {
        if (flickering == false)
        {
            timeStartedFlickering = Time.time;
            flickering = true;
            flickerStrength = 1f;
            flickerLength = 1.2f;
            flickerSpeed = 10;
            setFlickerIntensity();
            light.updateGraph = false;
        }
    }

    private void miniMiniFlicker()
    {
        if (lowPower)
            return;
        timeStartedFlickering = Time.time;
        flickering = true;
        flickerStrength = 0.25f;
        flickerSpeed = 10;
        flickerLength = 1.5f;
        setFlickerIntensity();
    }

    /// <summary>
    /// A length of 0 means the 1.5 second default, so a caller cannot request a zero-length
    /// flicker.
    /// </summary>
    public void miniFlicker(float _length = 0)
    {
        if (lowPower)
            return;
        if (_length == 0)
            _length = 1.5f;
        timeStartedFlickering = Time.time;
        flickering = true;
        flickerStrength = 1f;
        flickerSpeed = 10;
        flickerLength = _length;
        setFlickerIntensity();
    }

    public void flicker_short(float _length)
    {
        if (lowPower)
            return;
        if (_length == 0)
            _length = 5;
        timeStartedFlickering = Time.time;
        flickering = true;
        flickerSpeed = 10f;
        flickerStrength = 0.4f;
        flickerLength = _length;
        setFlickerIntensity();
    }

    public void flicker_medium(float _length)
    {
        if (lowPower)
            return;
        if (_length == 0)
            _length = 5;
        timeStartedFlickering = Time.time;
        flickering = true;
        // Speed 0.15 per second is slow enough that the light drifts rather than jitters; one full
        // 0.6 swing takes about 4 seconds.
        flickerSpeed = 0.15f;
        flickerStrength = 0.6f;
        flickerLength = _length;
        setFlickerIntensity();
    }
    /// <summary>
    /// Low power is a flicker_medium lasting 1000 seconds. The flag is set after the call, since
    /// flicker_medium returns early while lowPower is already true.
    /// </summary>
    public void setLowPower(bool destBool)
    {
        if (destBool == true)
        {
            flicker_medium(1000);
        }
        else
        {
            lowPower = false;
            stopFlickering();
        }
        lowPower = destBool;
    }

    /// <summary>
    /// Clearing flickering hands Update's branch to the fade-out in updateLightIntensity.
    /// </summary>
    public void startPoweringDown()
    {
        poweringDown = true;
        flickering = false;
    }

    /// <summary>
    /// lowPower is cleared so that a later powerUp does not restart the endless low-power flicker.
    /// </summary>
    public void powerDown()
    {
        poweringDown = false;
        lowPower = false;
        if (light != null)
            light.gameObject.SetActive(false);
        if (flare != null)
            flare.gameObject.SetActive(false);
    }

    public void powerUp()
    {
        poweringDown = false;
        lightIntensity = destLightIntensity;
        if (light != null)
            light.gameObject.SetActive(true);
        if (flare != null)
            flare.gameObject.SetActive(true);
    }

    /// <summary>
    /// Picks the next dip depth below destLightIntensity, so flickerStrength 0.25 dims by at most a
    /// quarter.
    /// </summary>
    private void setFlickerIntensity()
    {
        //sets the max flicker intensity to a decimal between the range specified by flickerStrength
        currentFlickerIntensity = Random.Range(0f, flickerStrength);
    }

    /// <summary>
    /// Resets intensity to full and restores the flare colour; a low-power light is then handed
    /// straight back to another long medium flicker.
    /// </summary>
    private void stopFlickering()
    {
        currentFlickerIntensity = 0f;
        flickering = false;
        lightIntensity = 1;
        light.LightIntensity = lightIntensity;
        if (flare != null)
        {
            flare.color = flareOriginalColor;
        }
        if (lowPower)
        {
            lowPower = false;
            setLowPower(true);
        }
        // The light graph is updated again only after the flicker is over; turnOnFlicker disables
        // it while flickering.
        light.updateGraph = true;
    }

    public void setFlareRotation()
    {
        if (flare != null)
        {
            flare.gameObject.transform.rotation = Quaternion.Euler(90, 0, 0);
        }
    }

    /// <summary>
    /// Each frame the intensity moves toward destLightIntensity minus a random dip, and a new dip
    /// is drawn once it gets there. Example: dest 1, dip 0.3 gives a target of 0.7, which speed 10
    /// reaches in about 0.03 s.
    /// </summary>
    public void updateLightIntensity()
    {
        //if the item is being picked up (and having its light source removed)
        if (poweringDown)
        {
            // Fades 0.3 per second, so from full intensity the light shuts off after about 3.3
            // seconds.
            lightIntensity -= 0.30f * Time.deltaTime;
            if (lightIntensity <= 0)
            {
                powerDown();
            }
        }

        //if this light object is flickering
        else if (flickering)
        {
            float destIntensity = destLightIntensity - currentFlickerIntensity;
            //if the light intensity is currently below destIntensity, we need to raise it
            if (lightIntensity < destIntensity)
            {
                //raise it
                lightIntensity += flickerSpeed * Time.deltaTime;
                //if now lightIntensity is at or above destIntensity, clamp it and reset everything for the next round
                if (lightIntensity >= destIntensity)
                {
                    // The overshoot is clamped back to the target. Clamping to 0 also stops a
                    // negative target (dip larger than dest) from going below zero.
                    lightIntensity = Mathf.Clamp(lightIntensity, 0, destIntensity);
                    setFlickerIntensity();
                }

            }
            // if the light intensity is currently above destIntensity, we need to lower it
            else if (lightIntensity > destIntensity)
            {
                //lower it
                lightIntensity -= flickerSpeed * Time.deltaTime;
                //if now lightIntensity is at or below destIntensity, clamp it and reset everything for the next round
                if (lightIntensity <= destIntensity)
                {
                    // The upper bound of 1 assumes destLightIntensity does not exceed 1.
                    lightIntensity = Mathf.Clamp(lightIntensity, destIntensity, 1);
                    setFlickerIntensity();
                }
            }
        }
        //only set the lights intensity if it's actually different to save processing power
        if (lightIntensity != light.LightIntensity)
        {
            light.LightIntensity = lightIntensity;
            //link changes in light to changes in flare
        }
        if (flare != null)
        {
            // The flare tracks brightness, so a flare at intensity 0.5 shows half of its original
            // colour, alpha included.
            flare.color = flareOriginalColor * light.LightIntensity;
        }
    }

    public override void Update()
    {
        base.Update();

        // An inactive light is skipped, so after powerDown or reaching zero only powerUp brings it
        // back.
        if (light != null && light.gameObject.activeInHierarchy)
        {
            //extremely simple way to test for velocity, if something besides sleeping - requires that items have rigidbody
            if (GetComponent<Rigidbody>() != null && !GetComponent<Rigidbody>().IsSleeping())
            {
                setFlareRotation();
            }
            updateLightIntensity();
            // Flicker length counts from the last flicker call, so a new flicker restarts the
            // timer.
            if (flickering && Time.time - timeStartedFlickering >= flickerLength)
            {
                stopFlickering();
            }

            // Exact zero is only reached through the clamp to 0; powerDown handles the fading
            // case.
            if (lightIntensity == 0)
            {
                light.gameObject.SetActive(false);
            }
        }
    }
}
