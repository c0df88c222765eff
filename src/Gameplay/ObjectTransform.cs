/*
 * Holds a game object's position, rotation, scale, layer and decor state, and pushes them to its
 * Unity transform. Setters store values and raise dirty flags. ApplyTransform, once a BaseObject
 * is attached, derives z from layer and sort order, writes the position, and writes rotation and
 * scale only when flagged, then clears those flags. serialize and unSerialize store scale and
 * angles relative to a per-name TransformData held in a static registry. LoadRegistry fills that
 * registry from a config resource and SaveRegistry writes it back sorted by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ni.game.based;
using ni.utils.math;
using A;
using Behaviours;
using Transforms;
using Gameplay;
namespace Gameplay {
public class ObjectTransform : GameFeature
{
	public static readonly int index = ComponentIndexer.A(typeof(ObjectTransform)).A();
	/// <summary>
	/// Computed once at type initialisation; it is the z gap between adjacent layers used by
	/// CalculateDepth and the decor formula.
	/// </summary>
	public static readonly float LAYERS_DISTANCE = 100f / DeviceInfo.aP ();

	/// <summary>
	/// Entries are created lazily by GetTransformData and are dropped only by LoadRegistry's Clear.
	/// </summary>
	private static readonly Dictionary<ni.utils.str.Str, TransformData> TRANSFORM_REGISTRY = new Dictionary<ni.utils.str.Str, TransformData> ();
	private static readonly ni.utils.str.Str strConfigTransformDataRegistry = ni.utils.str.Str.create ("Config/transformDataRegistry");

	public static readonly DecorOrderComparer myDecorComparator = new DecorOrderComparer ();

	private float myXYAngle;
	private bool myXYAngleChanged;

	private float myXZAngle;
	private bool myXZAngleChanged;

	private bool myScaleChanged;

	private float myScaleX = 1;
	private float myScaleY = 1;

	public float x;
	public float y;
	public float z;

	public bool AutoUpdate = true;
	public bool LocalPosition = true;

	private int mySortOrder = -1;

	private float oldX;
	private float oldY;
	private float oldZ;

    /// <summary>
    /// -1 means no layer: ApplyTransform then leaves z unchanged for non-decor objects.
    /// </summary>
    private int myLayer = -1;

	private BaseObject myBaseObject;

	public int GetSortOrder () {
		return mySortOrder;
	}
	public void SetSortOrder (int sortOrder) {
		mySortOrder = sortOrder;
	}

	private bool myIsDecor;
	public bool IsDecor () {
		return myIsDecor;
	}
	public void SetIsDecor (bool isDecor) {
		// The level object is notified only on an actual change, so repeating the same value is
		// free.
		bool changed = !(myIsDecor == isDecor);
		myIsDecor = isDecor;
		if (changed) {
			((EELevelObject)(LevelObject.getLevelObject ())).changeIsDecorFlag (this);
		}
	}

	public int GetLayer () {
		return myLayer;
	}
	public void SetLayer (int layer) {
		// The event carries the old and new layer and is raised before the field changes; setting
		// the same layer raises nothing.
		if (myLayer != layer) {
			GameServices.eventRouter.fireEvent(new LayerChangedEvent(myBaseObject, myLayer, layer));
		}
		myLayer = layer;
	}

	public BaseObject GetBaseObject () {
		return myBaseObject;
	}
	public void SetBaseObject (BaseObject baseObject) {
		myBaseObject = baseObject;
	}

	public void SetPosition (Vector3 position) {
		x = position.x;
		y = position.y;
		z = position.z;
	}

	public void SetPositionXY (float newX, float newY) {
		x = newX;
		y = newY;
	}

	public void SetPositionXYZ (float newX, float newY, float newZ) {
		x = newX;
		y = newY;
		z = newZ;
	}

	/// <summary>
	/// The dirty flags are set to true so the next ApplyTransform rewrites rotation and scale on a
	/// reused object, even though the values equal Unity's defaults.
	/// </summary>
	public override void Reset () {
		myXYAngle = 0;
		myXYAngleChanged = true;

		myXZAngle = 0;
		myXZAngleChanged = true;

		myScaleX = 1;
		myScaleY = 1;
		myScaleChanged = true;

		x = 0;
		y = 0;
		z = 0;

		AutoUpdate = true;
		LocalPosition = true;

		SetBaseObject(null);

		myPrevPosition = Vector3.zero;

        myLayer = -1;
		myIsDecor = false;
		SetSortOrder(-1);
	}

	private Vector3 myPrevPosition = Vector3.zero;
	public Vector3 GetPrevPosition () {
		return myPrevPosition;
	}

	public void SetXYAngle (float angle) {
		myXYAngle = angle;
		myXYAngleChanged = true;
	}
	public void SetXZAngle (float angle) {
		myXZAngle = angle;
		myXZAngleChanged = true;
	}

	public float GetXYAngle () {
		return myXYAngle;
	}

	public float GetXZAngle () {
		return myXZAngle;
	}

	public void SetScale (float scaleX, float scaleY) {
		myScaleX = scaleX;
		myScaleY = scaleY;
		myScaleChanged = true;
	}
	public void SetScaleX (float scaleX) {
		myScaleX = scaleX;
		myScaleChanged = true;
	}
	public void SetScaleY (float scaleY) {
		myScaleY = scaleY;
		myScaleChanged = true;
	}

	public float GetScaleX () {
		return myScaleX;
	}
	public float GetScaleY () {
		return myScaleY;
	}
	public bool IsScaleChanged () {
		return myScaleChanged;
	}

	public Vector3 GetScaleVector () {
		return new Vector3 (myScaleX, myScaleY, 1);
	}

	public void ClearChangedFlags () {
		myXYAngleChanged = false;
		myXZAngleChanged = false;
		myScaleChanged = false;
	}

	public Vector3 GetPositionVector () {
		return new Vector3 (x, y, z);
	}

	public Vector2 GetPositionVector2 () {
		return new Vector2 (x, y);
	}

	public Vector3 GetRoundedPosition () {
		return new Vector3 (NIMathUtils.roundXdigits (x, 2), NIMathUtils.roundXdigits (y, 2), z);
	}

	/// <summary>
	/// Higher layers sit at more negative z, and larger y moves z up within a layer; for example,
	/// layer 2 at y 100 gives -2*LAYERS_DISTANCE + 0.5.
	/// </summary>
	public static float CalculateDepth (int layer, float posY) {
		return -layer * LAYERS_DISTANCE + posY / 200;
	}

	private Vector3 GetDisplayPosition () {
		// A position that hasn't moved since the last apply is shown rounded to 2 digits in x and
		// y; a moving one uses raw values.
		if ((x == oldX) && (y == oldY)) {
			return GetRoundedPosition ();
		}
		return GetPositionVector ();
	}

	public void ApplyTransform () {
		if (GetBaseObject() == null) {
			return;
		}
		if (LocalPosition) {
			GetBaseObject().getEntity ().a<N> (N.index);
			if (!IsDecor()) {
				if (GetLayer () != -1) {
					z = CalculateDepth (GetLayer(), y);
				}
			} else {
				// Decor sits one layer distance past its layer and is spread by sort order; for
				// example, layer 0 with sort order 5 gives -LAYERS_DISTANCE - 0.0005.
				z = -LAYERS_DISTANCE * (GetLayer() + 1) - GetSortOrder () * 0.0001f;
			}
			GetBaseObject().transform.localPosition = GetDisplayPosition ();
		} else {
			GetBaseObject().transform.position = GetDisplayPosition ();
		}
		// Taken from the old values before they are overwritten, so GetPrevPosition lags one apply
		// behind the current position.
		myPrevPosition = new Vector3 (oldX, oldY, oldZ);
		oldX = x;
		oldY = y;
		oldZ = z;
		if (myXYAngleChanged || myXZAngleChanged) {
			// Euler angles in degrees: the XZ angle turns about the Y axis and the XY angle about
			// the Z axis.
			GetBaseObject().transform.rotation = Quaternion.Euler (0, myXZAngle, myXYAngle);
			myXYAngleChanged = false;
			myXZAngleChanged = false;
		}
		if (myScaleChanged) {
			GetBaseObject().transform.localScale = GetScaleVector ();
			myScaleChanged = false;
		}
	}

	/// <summary>
	/// Only non-default values are written, and z is never written. Scale and angles are stored
	/// relative to the registry entry for the "name" already present in this serializer; for
	/// example, scaleX 2 over a base of 0.5 stores 4. A name not yet registered gets a default
	/// entry as a side effect. layerNumber is always written, even when it is -1.
	/// </summary>
	public override void serialize (ni.serialization.JsonSerializer serializer) {
		base.serialize (serializer);
		float roundedX = NIMathUtils.roundXdigits (x, 2);
		if (roundedX != 0) {
			serializer.add ("x", roundedX);
		}
		float roundedY = NIMathUtils.roundXdigits (y, 2);
		if (roundedY != 0) {
			serializer.add ("y", roundedY);
		}
		float baseScaleX = 1;
		float baseScaleY = 1;
		float baseXYAngle = 0;
		float baseXZAngle = 0;
		ni.utils.str.Str name = serializer.getStr ("name");
		if (!ni.utils.str.Str.isNullOrEmpty (name)) {
			TransformData data = GetTransformData (name);
			baseScaleX = data.ScaleX;
			baseScaleY = data.ScaleY;
			baseXYAngle = data.XYAngle;
			baseXZAngle = data.XZAngle;
		}
		float relativeScaleX = GetScaleX () / baseScaleX;
		if (relativeScaleX != 1) {
			serializer.add ("scaleX", relativeScaleX);
		}
		float relativeScaleY = GetScaleY () / baseScaleY;
		if (relativeScaleY != 1) {
			serializer.add ("scaleY", relativeScaleY);
		}
		float relativeXYAngle = GetXYAngle () - baseXYAngle;
		if (relativeXYAngle != 0) {
			serializer.add ("angle", relativeXYAngle);
		}
		float relativeXZAngle = GetXZAngle () - baseXZAngle;
		if (myIsDecor) {
			serializer.add ("isDecor", myIsDecor);
		}
		if (myIsDecor && (relativeXZAngle != 0)) {
			serializer.add ("xzAngle", relativeXZAngle);
		}
        serializer.add ("layerNumber", myLayer);
	}

	public override void unSerialize (ni.serialization.JsonSerializer serializer) {
		base.unSerialize (serializer);
		x = serializer.getFloat ("x", 0);
		y = serializer.getFloat ("y", 0);
		float baseScaleX = 1;
		float baseScaleY = 1;
		float baseXYAngle = 0;
		float baseXZAngle = 0;
		ni.utils.str.Str name = serializer.getStr ("name");
		if (!ni.utils.str.Str.isNullOrEmpty (name)) {
			TransformData data = GetTransformData (name);
			baseScaleX = data.ScaleX;
			baseScaleY = data.ScaleY;
			baseXYAngle = data.XYAngle;
			baseXZAngle = data.XZAngle;
		}
		// Inverse of serialize: a stored 4 times a base of 0.5 gives 2. A zero product falls back
		// to the base scale, so an object never loads with zero scale.
		float scaleX = serializer.getFloat ("scaleX", 1) * baseScaleX;
		if (scaleX == 0) {
			scaleX = baseScaleX;
		}
		float scaleY = serializer.getFloat ("scaleY", 1) * baseScaleY;
		if (scaleY == 0) {
			scaleY = baseScaleY;
		}
		SetScale (scaleX, scaleY);
		SetXYAngle (serializer.getFloat ("angle", 0) + baseXYAngle);
		// Decor and layer are assigned directly, bypassing SetIsDecor and SetLayer, so loading
		// raises neither the level notification nor LayerChangedEvent.
		myIsDecor = serializer.getBool ("isDecor", false);
		myLayer = serializer.getInt("layerNumber", -1);
		if (myIsDecor) {
			SetXZAngle (serializer.getFloat ("xzAngle", 0) + baseXZAngle);
		}
	}

	/// <summary>
	/// Maps to [0, 360). Example: 725 gives 5; -30 gives 330; -360 gives 0.
	/// </summary>
	public static float NormalizeAngle (float angle) {
		if (angle >= 360) {
			angle -= (int)(angle / 360) * 360;
		} else if (angle < 0) {
			// Negative angles are mirrored: -30 becomes 360 - 30 = 330, and -360 gives 360, which
			// the outer call folds to 0.
			angle = NormalizeAngle (360 - NormalizeAngle (-angle));
		}
		return angle;
	}

	public static void LoadRegistry () {
		// Cleared first, so a missing config file leaves the registry empty. Entries without a
		// name are skipped, and a repeated name overwrites the same entry, so the last one wins.
		TRANSFORM_REGISTRY.Clear ();
		ni.serialization.JsonSerializer config = ni.serialization.JsonSerializer.createFromTextFile (strConfigTransformDataRegistry, false);
		if (config != null) {
			ni.serialization.JsonSerializer.Array items = config.getArray ("objectsGlobalTransformData");
			int i;
			for (i = 0; i < items.size (); i++) {
				ni.utils.str.Str name = items.getItem (i).getStr ("name");
				float scaleX = items.getItem (i).getFloat ("scaleX", 1);
				float scaleY = items.getItem (i).getFloat ("scaleY", 1);
				int angle = items.getItem (i).getInt ("angle", 0);
				int xzAngle = items.getItem (i).getInt ("xzAngle", 0);
				if (!ni.utils.str.Str.isNullOrEmpty (name)) {
					TransformData data = GetTransformData (name);
					data.ScaleX = scaleX;
					data.ScaleY = scaleY;
					data.XYAngle = angle;
					data.XZAngle = xzAngle;
				}
			}
		}
	}

	public static void SaveRegistry () {
		ni.serialization.JsonSerializer serializer = new ni.serialization.JsonSerializer ();
		ni.serialization.JsonSerializer.Array items = serializer.addArray ("objectsGlobalTransformData");
		List<ni.utils.str.Str> names = new List<ni.utils.str.Str> (TRANSFORM_REGISTRY.Keys);
		// Sorting gives a stable file order. Default entries and default fields are left out,
		// matching the defaults LoadRegistry applies.
		names.Sort();
		foreach (ni.utils.str.Str name in names) {
			TransformData data = GetTransformData (name);
			if (!data.IsDefault ()) {
				ni.serialization.JsonSerializer item = items.addItem ();
				item.add ("name", name);
				if (data.ScaleX != 1) {
					item.add ("scaleX", data.ScaleX);
				}
				if (data.ScaleY != 1) {
					item.add ("scaleY", data.ScaleY);
				}
				if (data.XYAngle != 0) {
					item.add ("angle", data.XYAngle);
				}
				if (data.XZAngle != 0) {
					item.add ("xzAngle", data.XZAngle);
				}
			}
		}
		TransformConfigFile file = new TransformConfigFile ("Assets/Resources/Common/Config/transformDataRegistry.txt");
		file.a (serializer.serialize ());
	}

	/// <summary>
	/// Never returns null; any lookup of an unknown name adds a default entry, which SaveRegistry
	/// later skips through IsDefault.
	/// </summary>
	public static TransformData GetTransformData (ni.utils.str.Str name) {
		TransformData data;
		TRANSFORM_REGISTRY.TryGetValue (name, out data);
		if (data == null) {
			data = new TransformData ();
			TRANSFORM_REGISTRY.Add (name, data);
		}
		return data;
	}
}}

namespace Transforms {
public class TransformData {
	public float ScaleX = 1;
	public float ScaleY = 1;

	public float XYAngle;
	public float XZAngle;

	public bool IsDefault () {
		return (ScaleX == 1) && (ScaleY == 1) && (XYAngle == 0) && (XZAngle == 0);
	}

	public void Reset () {
		ScaleX = 1;
		ScaleY = 1;
		XYAngle = 0;
		XZAngle = 0;
	}
}}

namespace Behaviours {
public class LayerChangedEvent : ni.events.AbstractEvent {
	public int myOldLayer;
	public int myNewLayer;
	public ni.game.based.BaseObject myObject;

	public LayerChangedEvent(ni.game.based.BaseObject layerObject, int oldLayer, int newLayer) {
		myObject = layerObject;
		myOldLayer = oldLayer;
		myNewLayer = newLayer;
	}
}}

namespace Transforms {
public class DecorOrderComparer : IComparer<GameObjectContext>
{
	public int Compare (GameObjectContext first, GameObjectContext second) {
		ObjectTransform firstTransform = first.a<ObjectTransform>(ObjectTransform.index);
		ObjectTransform secondTransform = second.a<ObjectTransform>(ObjectTransform.index);
		// Orders by ascending sort order; equal orders compare as 0.
		if (firstTransform.GetSortOrder() <= secondTransform.GetSortOrder()) {
			if (firstTransform.GetSortOrder() != secondTransform.GetSortOrder()) {
				return -1;
			}
			return 0;
		}
		return 1;
	}
}}
