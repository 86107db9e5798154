/*
 * Runs a simulated clock that rotates a directional light and notifies listeners as time passes.
 * Init restores the clock from the object's iteration, the count of whole minutes since a fixed
 * start moment. Each physics step then adds timeScale seconds, re-aims the light and raises
 * events. When the minute or hour rolls over, it reports the new iteration through
 * CallStateChanged. A static instance, set in Init, gates the ticking.
 */
using System;
using TMPro;
using UnityEngine;

namespace alrilix.game
{
    [ExecuteInEditMode]
    public class SunPositionController : core.WorldObject
    {
        private DateTime previousDateTime;
        /// <summary>
        /// Set in Init; until then FixedUpdate does nothing, and the controller initialized last is
        /// the one kept.
        /// </summary>
        public static SunPositionController instance;

        /// <summary>
        /// Reference point for iteration: iteration N means N minutes after this moment.
        /// </summary>
        private DateTime startDate = new DateTime(2025, 01, 01, 6, 0, 0);
        [Header("Настройки даты и времени (UTC)")]
        public int year = 2025;
        [Range(1, 12)] public int month = 4;
        [Range(1, 31)] public int day = 14;
        [Range(0, 23)] public int hour = 12;
        [Range(0, 59)] public int minute;
        [Range(0, 59)] public int second;
        private DateTime dateTime;
        public event Action OnMinutePassed;
        public event Action OnHourPassed;
    
        [Header("Географические координаты")]
        [Range(-90, 90)] public float latitude = 55.7558f;
        [Range(-180, 180)] public float longitude = 37.6176f;
        [SerializeField] private float tilt = 23.5f;
        public delegate void EventDirChanged(Vector3 newSunDirection);
        public event EventDirChanged OnDirChanged;
    
        /// <summary>
        /// Inside this class, Time means this DateTime, not UnityEngine.Time.
        /// </summary>
        public DateTime Time => dateTime;

        [SerializeField] private AnimationCurve daylightBrightnessCurve;
        public Light directionalLight;
        [SerializeField] private float angle;
        /// <summary>
        /// The curve is sampled with the day fraction 0..1, e.g. 0.5 at noon.
        /// </summary>
        public float Brightness => daylightBrightnessCurve.Evaluate(normalizedTime);
        /// <summary>
        /// Simulated seconds added per FixedUpdate, so clock speed follows the physics timestep.
        /// </summary>
        int timeScale = 1;
        private float normalizedTime;
        public event Action OnNextMinute;

        public override void Init(core.WorldObjectData objectData)
        {
            instance = this;
            base.Init(objectData);
            SetFromIteration(iteration);
            UpdateSunPosition();
        }


        private void Update()
        {

        }

        private void SetFromIteration(int iteration)
        {
            dateTime = startDate.AddMinutes(iteration);
        }

        private int GetIteration()
        {
            // Truncates to whole minutes, so restoring from it lands on the start of that minute.
            return (int)(dateTime - startDate).TotalMinutes;
        }

        private void FixedUpdate()
        {
            if (instance == null) return;
            previousDateTime = dateTime;
            dateTime += new TimeSpan(0, 0, timeScale);
            UpdateSunPosition();
            // At 06:59:59 plus one second both minute and hour change, so both branches run and
            // CallStateChanged is sent twice with the same iteration.
            if (previousDateTime.Minute != dateTime.Minute)
            {
                OnMinutePassed?.Invoke();
                CallStateChanged(new core.WorldObjectData() { iteration = GetIteration() });
            }

            if (previousDateTime.Hour != dateTime.Hour)
            {
                OnHourPassed?.Invoke();
                CallStateChanged(new core.WorldObjectData() { iteration = GetIteration() });
            }
        }

        public virtual void UpdateSunPosition()
        {
            if (directionalLight == null)
            {
                return;
            }
            //Блок обновления
            float secondsInDay = Time.Hour * 3600f + Time.Minute * 60f + Time.Second;
            float totalSeconds = 24f * 3600f;
            normalizedTime = secondsInDay / totalSeconds;
            angle = normalizedTime * 360f - 180f;
            // The product applies the spin around Y first and the fixed tilt about X second.
            directionalLight.transform.rotation =  CalculateSimpleSunRotation(tilt, angle);
            OnDirChanged?.Invoke(directionalLight.transform.forward);
        
            // Fires only when a tick lands exactly on second 0.
            if (dateTime.Second==0)
            {
                OnNextMinute?.Invoke();
            }
        }

        /// <summary>
        /// Returns a unit vector with y up, built from a declination based on the sun's longitude
        /// in Julian centuries and an hour angle from the time of day shifted by longitude at 15
        /// degrees per hour.
        /// </summary>
        protected virtual Vector3 CalculateSunDirection(DateTime dateTime, float lat, float lon)
        {
            double julianDate = GetJulianDate(dateTime);
            double T = (julianDate - 2451545.0) / 36525.0;
            double L0 = (280.46646 + T * (36000.76983 + T * 0.0003032)) % 360.0;
            double M = 357.52911 + T * (35999.05029 - 0.0001537 * T);
            double C = Math.Sin(Deg2Rad(M)) * (1.914602 - T * (0.004817 + 0.000014 * T)) + Math.Sin(Deg2Rad(2 * M)) * (0.019993 - 0.000101 * T) + Math.Sin(Deg2Rad(3 * M)) * 0.000289;
            double trueLong = L0 + C;
            double epsilon = 23.439 - 0.0000004 * T;
            double declination = Rad2Deg(Math.Asin(Math.Sin(Deg2Rad(epsilon)) * Math.Sin(Deg2Rad(trueLong))));
            double timeOfDay = dateTime.TimeOfDay.TotalHours;
            double hourAngle = ((timeOfDay + lon / 15.0) * 15.0 - 180) % 360;
            double decRad = Deg2Rad(declination);
            double latRad = Deg2Rad(lat);
            double hourRad = Deg2Rad(hourAngle);
            double x = Math.Cos(decRad) * Math.Sin(hourRad);
            double y = Math.Sin(decRad) * Math.Cos(latRad) - Math.Cos(decRad) * Math.Cos(hourRad) * Math.Sin(latRad);
            double z = Math.Sin(decRad) * Math.Sin(latRad) + Math.Cos(decRad) * Math.Cos(hourRad) * Math.Cos(latRad);
            return new Vector3((float)x, (float)z, (float)y).normalized;
        }

        /// <summary>
        /// Approximation: declination follows a sine over the year, hour angle is 15 degrees per
        /// hour from noon, and azimuth is mirrored after noon because acos only covers 0..pi.
        /// </summary>
        protected virtual Vector3 CalculateSimpleSunDirection(DateTime time, float latitude, float longitude)
        {
            int dayOfYear = time.DayOfYear;
            float localTime = (float)time.TimeOfDay.TotalHours;
            float declination = 23.45f * Mathf.Sin(Mathf.Deg2Rad * (360.0f / 365.0f) * (dayOfYear - 81));
            float hourAngle = (localTime - 12.0f) * 15.0f;
            float latRad = Mathf.Deg2Rad * latitude;
            float decRad = Mathf.Deg2Rad * declination;
            float hourRad = Mathf.Deg2Rad * hourAngle;
            float elevation = Mathf.Asin(Mathf.Sin(latRad) * Mathf.Sin(decRad) + Mathf.Cos(latRad) * Mathf.Cos(decRad) * Mathf.Cos(hourRad));
            float azimuth = Mathf.Acos(Mathf.Clamp((Mathf.Sin(decRad) - Mathf.Sin(latRad) * Mathf.Sin(elevation)) / (Mathf.Cos(latRad) * Mathf.Cos(elevation)), -1f, 1f));
        
            if (localTime > 12.0f)
                azimuth = 2.0f * Mathf.PI - azimuth;
            float x = Mathf.Sin(azimuth) * Mathf.Cos(elevation);
            float y = Mathf.Sin(elevation);
            float z = Mathf.Cos(azimuth) * Mathf.Cos(elevation);
            return new Vector3(x, y, z).normalized;
        }

        protected virtual Quaternion CalculateSimpleSunRotation(float axisTilt, float sunRotationAngle)
        {
            Quaternion tiltApplied = Quaternion.Euler(axisTilt, 0f, 0f);
            Quaternion sunRotation = Quaternion.Euler(0f, sunRotationAngle, 0f);
            return tiltApplied * sunRotation;
        }

        /// <summary>
        /// Julian day count, including the fraction of the day from hours, minutes and seconds.
        /// </summary>
        private double GetJulianDate(DateTime date)
        {
            int A = date.Year / 100;
            int B = 2 - A + A / 4;
            return Math.Floor(365.25 * (date.Year + 4716)) + Math.Floor(30.6001 * (date.Month + 1)) + date.Day + B - 1524.5 + (date.Hour + date.Minute / 60.0 + date.Second / 3600.0) / 24.0;
        }

        private double Deg2Rad(double deg)
        {
            return deg * Math.PI / 180.0;
        }

        private double Rad2Deg(double rad)
        {
            return rad * 180.0 / Math.PI;
        }

        private void OnGUI()
        {
            GUILayout.BeginArea(new Rect(10, 10, 300, 170));
            GUIStyle style = new GUIStyle(GUI.skin.label);
            style.fontSize = 36;
            style.normal.textColor = Color.yellow;
            string timeString = string.Format("{0:00}:{1:00}:{2:00}", Time.Hour, Time.Minute, Time.Second);
            GUILayout.Label("Current Time: " + timeString, style);
            GUILayout.Label(string.Format("Time scale: {0}", timeScale), style);
            GUILayout.EndArea();
        }
    }
}
