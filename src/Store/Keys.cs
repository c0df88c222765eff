using System;
using System.IO;
using ni.db;
namespace Behaviours {
/// <summary>
/// The database a table belongs to.
/// </summary>
class Y : B.E
{
	private string myFolder;
	private string myName;
	private int myId;
	private int myCacheSize;

	public Y (string folder, string name, int id, int cacheSize) {
		myFolder = folder;
		myName = name;
		myId = id;
		myCacheSize = cacheSize;
	}

	public string a () {
		return myFolder;
	}
	public string A () {
		return myName;
	}
	public int B () {
		return myId;
	}
	public int c () {
		return myCacheSize;
	}
}}

namespace Behaviours {
/// <summary>
/// An index key: a value, compared with null first, and the offsets an index keeps under it.
/// </summary>
class Z : IComparable
{
	private object myValue;
	private C.G myOffsets = new C.G ();

	public Z () {
	}
	public Z (object value) {
		myValue = value;
	}

	public void a (object value) {
		myValue = value;
	}
	public Z A (object value) {
		return new Z (value);
	}
	public C.G b () {
		return myOffsets;
	}

	public int CompareTo (object obj) {
		object other = ((Z)obj).myValue;
		if (myValue == null) {
			return (other == null) ? 0 : -1;
		}
		if (other == null) {
			return 1;
		}
		return ((IComparable)myValue).CompareTo (other);
	}
}}

namespace Behaviours {
/// <summary>
/// The BLOB column: stores a B.C's bytes, and reads them back into a B.C of the same table.
/// </summary>
class u : B.sy
{
	private Database.Table myTable;

	public u (string name, Database.Table table) : base (name, ColumnType.BLOB) {
		myTable = table;
	}

	protected override void WriteValue (BinaryWriter writer) {
		byte[] data = ((MemoryStream)_value).ToArray ();
		writer.Write (data.Length);
		writer.Write (data);
	}

	protected override object ReadValue (BinaryReader reader) {
		return new B.C (myTable, new MemoryStream (reader.ReadBytes (reader.ReadInt32 ())));
	}
}}

namespace Gameplay {
/// <summary>
/// The key of compound indexes: compares as its B.O.
/// </summary>
class z : Behaviours.Z
{
	public z (B.O key) : base (key) {
	}
}}
