/*
 * Returns strings by integer id, decoding each one from an embedded manifest resource on first use
 * and caching the result. The static constructor inspects the stack of whatever triggers it and
 * folds that into callerSeed and callerFlags. The first Decrypt call opens the resource, reads its
 * key header and mixes callerSeed with an assembly checksum into streamKey, which every later
 * lookup uses to find and unmask entries. Every read of the shared reader happens under a lock on
 * cache.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class ResourceStrings
{
	/// <summary>
	/// A value of -1 means each entry stores its own key length; any other value is one fixed key
	/// length for all entries. It is read only when there is no shared key.
	/// </summary>
	private static short keyLength;

	private static readonly ConcurrentDictionary<int, string> cache;

	/// <summary>
	/// When this is set, every entry uses this one key and no per-entry key is read.
	/// </summary>
	private static byte[] sharedKey;

	private static int callerSeed;

	private static int streamKey;

	private static byte[] publicKeyToken;

	private static CallerKinds callerFlags;

	private static ResourceReader reader;

	/// <summary>
	/// Accumulates the caller checks; its final value decides whether lookups return the fixed
	/// fallback string and whether the ASCII and token steps apply.
	/// </summary>
	private static int state;

	[Flags]
	private enum CallerKinds
	{
		Unknown = 1,
		Reflection = 4,
		Known = 16
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	static ResourceStrings()
	{
		int seed;
		int baseValue = -1148036691;
		int skip;
		int mixValue = baseValue ^ -147509511;
		cache = new ConcurrentDictionary<int, string>();
		skip = 2;
		// Skipping two frames and then taking frame 0 picks the method that triggered type
		// initialisation; if that frame is missing, a full trace is taken and frame 1 is used.
		StackTrace trace = new StackTrace(skip, false);
		skip -= 2;
		StackFrame frame = trace.GetFrame(skip);
		int index = skip;
		if (frame == null)
		{
			trace = new StackTrace();
			index = 1;
			frame = trace.GetFrame(index);
		}
		seed = -~-~-~~-(-~~(-1271780400 - baseValue ^ mixValue)) ^ -~-~~-(-~-~~(baseValue + 2119876549 - mixValue));
		MethodBase method = frame != null ? frame.GetMethod() : null;
		if (frame != null)
		{
			seed ^= ~-(-~-~~-~-~(1567941207 - baseValue ^ mixValue));
		}
		Type declaringType = method != null ? method.DeclaringType : null;
		if (declaringType == typeof(RuntimeMethodHandle))
		{
			callerFlags |= CallerKinds.Reflection;
			seed ^= baseValue + -1860886322 - mixValue + skip;
		}
		else if (declaringType == null)
		{
			if (IsTrustedCaller(trace, index))
			{
				seed ^= ~-(-~~-(-~-~~(1860863093 - baseValue + mixValue))) - skip;
				callerFlags |= CallerKinds.Known;
			}
			else
			{
				callerFlags |= CallerKinds.Unknown;
				seed ^= ~-(-~~-~-~((-147538122 ^ baseValue) - mixValue));
			}
		}
		else
		{
			callerFlags |= CallerKinds.Known;
			seed ^= ~-~-~-(-~~-~(baseValue + -137987169 ^ mixValue)) - skip;
		}
		callerSeed += seed;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		if (cache.TryGetValue(id, out var value))
		{
			return value;
		}
		return Decrypt(id, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string Decrypt(int id, bool intern)
	{
		int key = 1657793767;
		int mask = -1705501185 - key;
		string result = null;
		bool redirected = false;
		while (true)
		{
			// This is reached only after a redirect: if the target id is already cached, its
			// string is returned without touching the stream.
			if (redirected && cache.TryGetValue(id, out result))
			{
				return result;
			}
			int seed;
			byte[] entryKey;
			byte[] data;
			int header;
			int length;
			int expected;
			int actual;
			int check;
			byte[] token;
			lock (cache)
			{
				// The first call builds the reader and streamKey; later calls reuse streamKey as
				// the seed.
				if (reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					Assembly callingAssembly;
					try
					{
						callingAssembly = Assembly.GetCallingAssembly();
					}
					catch (PlatformNotSupportedException)
					{
						callingAssembly = executingAssembly;
					}
					state |= key ^ 1432309629 ^ mask;
					Assembly resourceAssembly = executingAssembly;
					StringBuilder nameBuilder = new StringBuilder();
					int part = -1241761176 + key + mask;
					nameBuilder.Append((char)(byte)(part >> 16)).Append((char)(byte)(part >> 24)).Append((char)(byte)(part >> 8))
						.Append((char)(byte)part);
					part = key ^ 372697273 ^ mask;
					nameBuilder.Append((char)(byte)(part >> 16)).Append((char)(byte)(part >> 24)).Append((char)(byte)(part >> 8))
						.Append((char)(byte)part);
					part = -1698803095 - key - mask;
					nameBuilder.Append((char)(byte)part).Append((char)(byte)(part >> 8)).Append((char)(byte)(part >> 16));
					// The resource name is assembled from character codes packed into the
					// constants, and GetManifestResourceStream returns null if no resource has
					// that name.
					Stream resourceStream = resourceAssembly.GetManifestResourceStream(nameBuilder.ToString());
					int skip = 2;
					StackTrace trace = new StackTrace(skip, false);
					state ^= key + -726123657 ^ mask | skip;
					skip -= 2;
					StackFrame frame = trace.GetFrame(skip);
					int index = skip;
					if (frame == null)
					{
						trace = new StackTrace();
						index = 1;
						frame = trace.GetFrame(index);
					}
					MethodBase method = frame != null ? frame.GetMethod() : null;
					state ^= skip + ((key ^ -1430772849) + mask);
					Type declaringType = method != null ? method.DeclaringType : null;
					if (frame == null)
					{
						state ^= key + -725902108 - mask;
					}
					bool suspicious = declaringType == typeof(RuntimeMethodHandle);
					state ^= -1705501025 - key ^ mask;
					if (!suspicious)
					{
						suspicious = declaringType == null;
						if (suspicious)
						{
							if (IsTrustedCaller(trace, index))
							{
								suspicious = false;
							}
							else
							{
								state ^= (key ^ 1430545740) - mask;
							}
						}
					}
					if (suspicious == (trace != null))
					{
						state ^= 32;
					}
					state ^= 726127925 - key + mask | 1 + skip;
					reader = new ResourceReader(resourceStream);
					// The first header value chooses the key scheme: zero means a key length
					// follows, and any other value is the byte count of a shared key.
					short sharedLength = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-~(key + -726137893 - mask)));
					if (sharedLength == 0)
					{
						keyLength = (short)(reader.ReadInt16() ^ (short)~-(-~~-~-~(1430773604 ^ key ^ mask)));
					}
					else
					{
						sharedKey = reader.ReadBytes(sharedLength);
					}
					// The token always comes from the executing assembly, because the calling
					// assembly found above is overwritten here.
					callingAssembly = executingAssembly;
					AssemblyName assemblyName = GetAssemblyName(callingAssembly);
					publicKeyToken = GetPublicKeyToken(assemblyName);
					seed = callerSeed;
					// Clearing callerSeed means the static constructor's contribution counts only
					// once.
					callerSeed = 0;
					long checksum = AssemblyVerifier.ComputeChecksum();
					seed ^= (int)(uint)checksum;
					seed ^= key + 1047561390 - mask;
					seed ^= (537242162 ^ key) + mask;
					int accumulator = seed ^ -1328947398 + key - mask;
					int initial = accumulator;
					int step = (key ^ -1430772806) + mask;
					ISequenceEnumerator<int> enumerator = ((ISequence<int>)new Sequences.MappedSequence(726121421 - key | mask) { InitialCount = initial }).GetEnumerator();
					try
					{
						while (((ISequenceEnumerator)enumerator).MoveNext())
						{
							int value = enumerator.Current();
							accumulator ^= value - step;
							step -= 3 + accumulator >> 8;
						}
					}
					finally
					{
						if (enumerator != null)
						{
							enumerator.Dispose();
						}
					}
					int product = accumulator * (-726124338 + key ^ mask) % (753863100 - key + mask);
					seed ^= (1432155821 ^ key) - mask + -~-~-~-~~-~(1705501409 + key ^ mask);
					seed ^= -~-~~-(-~~(700350827 - key + mask));
					seed += product;
					streamKey = seed;
					state = state & -457686109 + key - mask ^ (1430767483 ^ key ^ mask);
					if (((int)callerFlags & ~-(-~-~~-~-~(-1705501203 - key - mask))) == 0)
					{
						state = key ^ 1430746693 ^ mask;
					}
				}
				else
				{
					seed = streamKey;
				}
				if (state == -726077461 + key - mask)
				{
					char[] fallback = new char[3];
					fallback[0] = (char)((-1430772825 ^ key) + mask);
					fallback[1] = '0';
					fallback[2] = (char)(-726121335 + key - mask);
					return new string(fallback);
				}
				// The id is mixed with seed to give the entry's stream position, so a different
				// streamKey reads from a different place.
				int offset = id ^ 1130969047 - key + mask ^ seed;
				offset ^= -620358712 + key - mask;
				reader.GetStream().Position = offset;
				if (sharedKey != null)
				{
					entryKey = sharedKey;
				}
				else
				{
					short entryLength;
					if (keyLength == -1)
					{
						entryLength = (short)(reader.ReadInt16() ^ 726150609 - key + mask ^ offset);
					}
					else
					{
						entryLength = keyLength;
					}
					if (entryLength == 0)
					{
						entryKey = null;
					}
					else
					{
						entryKey = reader.ReadBytes(entryLength);
						for (int i = 0; i != entryKey.Length; i = 1 + i)
						{
							// Each key byte is XORed with one byte of streamKey in turn. For
							// example, i = 5 gives 3 & 5 = 1, a shift of 8, and so the
							// second-lowest byte.
							entryKey[i] ^= (byte)(streamKey >> ((3 & i) << 3));
						}
					}
				}
				length = reader.ReadInt32() ^ offset ^ -~-~-~~-~(key + 93459533 - mask) ^ seed;
				// A marker length means the entry holds the four bytes of another id, and the loop
				// restarts with that id instead of reading text.
				if (length == (key ^ -1430773247 | mask))
				{
					byte[] redirect = reader.ReadBytes(4);
					id = 885920230 + key + mask ^ seed;
					id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
					redirected = true;
					continue;
				}
				expected = -1704941947 - key ^ mask;
				actual = state;
				header = length;
				check = actual - 12;
				length &= key + 1973936640 + mask;
				data = reader.ReadBytes(length);
				token = publicKeyToken;
			}
			bool isAscii = (header & (key ^ 357031423 ^ mask)) != 0;
			bool isCompressed = (header & 1262992335 - key + mask) != 0;
			bool skipIntern = (header & (1421362225 + key ^ mask)) != 0;
			byte[] keyBytes = entryKey;
			byte[] bytes = data;
			byte first = keyBytes[1];
			int count = bytes.Length;
			byte previous = (byte)(count + 11 ^ 7 + first);
			uint generator = (keyBytes[0] | (uint)keyBytes[2] << 8) + ((uint)previous << 3);
			ushort random = 0;
			int position = 0;
			while (position < count)
			{
				// A new 16-bit value is drawn at each even position: its low byte masks that byte,
				// and its high byte, shifted down, masks the next one.
				if ((position & 1) == 0)
				{
					generator = generator * (uint)((1430559218 ^ key) - mask) + (uint)(1708032196 + key + mask);
					random = (ushort)(generator >> 16);
				}
				byte low = (byte)random;
				random >>= 8;
				byte current = bytes[position];
				// Addition binds tighter than XOR, so this is current ^ first ^ (3 + previous) ^
				// low; previous is the masked input byte, which chains each byte to the one before
				// it.
				bytes[position] = (byte)(current ^ first ^ 3 + previous ^ low);
				position = 1 + position;
				previous = current;
			}
			// When state equals expected, this reduces to token != null, so an assembly whose
			// token was empty (and was normalised to null) skips this step.
			if ((token != null) != !(expected == actual))
			{
				for (int i = 0; i < length; i++)
				{
					byte mix = token[7 & i];
					mix = (byte)(mix << 3 | mix >> 5);
					bytes[i] = (byte)(bytes[i] ^ mix);
				}
			}
			byte[] text;
			int textLength;
			if (!isCompressed)
			{
				text = bytes;
				textLength = length;
			}
			else
			{
				// A compressed entry starts with its output length, with the most significant byte
				// at index 1, followed by the bytes at indexes 0, 3 and 2.
				textLength = bytes[2] | bytes[0] << 16 | bytes[3] << 8 | bytes[1] << 24;
				text = new byte[textLength];
				Decompress(bytes, 4, text);
			}
			// ASCII text maps each byte to one char; otherwise each little-endian byte pair
			// becomes one UTF-16 char.
			if (isAscii && check == expected - 12)
			{
				char[] chars = new char[textLength];
				for (int i = 0; i < textLength; i++)
				{
					chars[i] = (char)text[i];
				}
				result = new string(chars);
			}
			else
			{
				char[] chars = new char[textLength / 2];
				int charIndex = 0;
				for (int i = 0; i < textLength; i = 2 + i)
				{
					chars[charIndex++] = (char)(text[i] | text[1 + i] << 8);
				}
				result = new string(chars);
			}
			check += (1430773120 ^ key ^ mask) + (check & 3) << 5;
			// If the check derived from state disagrees with the expected value, the decoded text
			// is replaced by a number formatted from length, id and check.
			if (check != expected - 12 + (726121550 - key + mask + (expected - 12 & 3) << 5))
			{
				int number = length + id ^ (1430886279 ^ key ^ mask) ^ check & 726122716 - key + mask;
				StringBuilder formatBuilder = new StringBuilder();
				int formatChar = key + -726121383 ^ mask;
				formatBuilder.Append((char)(byte)formatChar);
				result = number.ToString(formatBuilder.ToString());
			}
			// After a redirect, id holds the target, so the string is cached under the target id;
			// a later call for the first id reads its redirect again and then hits the cache at
			// the top of the loop.
			if (!skipIntern & intern)
			{
				result = string.Intern(result);
				cache[id] = result;
			}
			return result;
		}
	}

	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		try
		{
			return assembly.GetName();
		}
		catch
		{
			return new AssemblyName(assembly.FullName);
		}
	}

	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller(StackTrace trace, int index)
	{
		// First checks the frame just above index, and accepts it if its assembly's token has
		// eight bytes with the expected first and last values.
		StackFrame frame = trace.GetFrame(index = index + 1);
		Assembly assembly = frame != null ? frame.GetMethod()?.DeclaringType?.Assembly : null;
		if (assembly != null)
		{
			AssemblyName assemblyName = GetAssemblyName(assembly);
			byte[] array = GetPublicKeyToken(assemblyName);
			if (array != null && array.Length == 8 && array[0] == 183 && array[7] == 137)
			{
				return true;
			}
		}
		// Otherwise walks outward one frame at a time, returning true at the first frame from this
		// assembly and false when the frames run out.
		do
		{
			frame = trace.GetFrame(index = index + 1);
			if (frame == null)
			{
				return false;
			}
			assembly = frame.GetMethod()?.DeclaringType?.Assembly;
		}
		while (assembly == null || assembly != typeof(ResourceStrings).Assembly);
		return true;
	}

	private static void Decompress(byte[] input, int position, byte[] output)
	{
		int outPosition = 0;
		int bit = 128;
		int flags = 0;
		int length = output.Length;
		while (outPosition < length)
		{
			// bit cycles through 1, 2, 4 … 128, and each wrap loads a new flag byte for the next
			// eight items; the starting value of 128 makes the first iteration load one
			// immediately.
			if ((bit <<= 1) == 256)
			{
				bit = 1;
				flags = input[position++];
			}
			if ((flags & bit) != 0)
			{
				// A set bit marks a two-byte back reference: count is the top six bits of the
				// first byte plus 3, and distance is the low ten bits of both bytes. For example,
				// 0x09 0x05 gives count 5 and distance 261.
				int count = (input[position] >> 2) + 3;
				int distance = (input[position] << 8 | input[position + 1]) & 1023;
				position += 2;
				int source = outPosition - distance;
				if (source < 0)
				{
					return;
				}
				while (--count >= 0 && outPosition < length)
				{
					output[outPosition++] = output[source++];
				}
			}
			else
			{
				output[outPosition++] = input[position++];
			}
		}
	}

	private sealed class ResourceReader
	{
		private Stream stream;

		private byte[] buffer;

		public ResourceReader(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return stream;
		}

		public short ReadInt16()
		{
			Fill(2);
			return (short)(buffer[0] | buffer[1] << 8);
		}

		public int ReadInt32()
		{
			Fill(4);
			return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		private void Fill(int count)
		{
			int offset = 0;
			int read;
			if (count == 1)
			{
				read = stream.ReadByte();
				if (read == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)read;
				return;
			}
			do
			{
				// Read may return fewer bytes than asked for, so the loop runs until count bytes
				// are in the buffer, and an end of stream throws.
				read = stream.Read(buffer, offset, count - offset);
				if (read == 0)
				{
					ThrowEndOfStream();
				}
				offset += read;
			}
			while (offset < count);
		}

		public void Close()
		{
			Stream current = stream;
			stream = null;
			if (current != null)
			{
				current.Close();
			}
			buffer = null;
		}

		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] bytes = new byte[count];
			int total = 0;
			do
			{
				int read = stream.Read(bytes, total, count);
				if (read == 0)
				{
					// Unlike Fill, reaching the end of the stream here returns the bytes read so
					// far, trimmed, instead of throwing.
					break;
				}
				total += read;
				count -= read;
			}
			while (count > 0);
			if (total != bytes.Length)
			{
				byte[] trimmed = new byte[total];
				Buffer.BlockCopy(bytes, 0, trimmed, 0, total);
				bytes = trimmed;
			}
			return bytes;
		}
	}
}
