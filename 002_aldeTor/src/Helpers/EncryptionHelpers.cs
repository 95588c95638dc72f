/*
 * XORs data with a repeating ASCII key. The byte-array XorBytes does the work and can append or
 * verify a two-byte checksum; the other three overloads only convert strings to and from ASCII
 * bytes around it. XorFile streams one file through a key whose index jumps by the sum of each
 * read and written byte, so its output differs from XorBytes with the same key. XorDir mirrors a
 * directory tree by calling XorFile on the files it lists. XOR and that index step are symmetric,
 * so a second pass with the same key and no checksum flags restores the data.
 */
using System.IO;
using System.Text;

namespace aldeTor.Helpers {
	public class EncryptionHelpers
	{
		// string to xor encryption
		public static bool XorBytes (string key, byte[] input, out byte[] output, bool add_checksum, bool check_checksum)
		{
			// Output stays null whenever the method returns false before the output array is
			// allocated.
			output = null;

			if (key == null || input == null) {
				return false;
			}

			byte[] k = Encoding.ASCII.GetBytes (key);
			var k_length = k.GetLength (0);
			var input_length = input.GetLength (0);
			// With check_checksum the last two input bytes are the checksum rather than data, so a
			// three-byte input decodes one byte and an input of two bytes or fewer fails.
			if (check_checksum) {
				input_length -= 2;
			}
			if (input_length <= 0) {
				return false;
			}
			int output_length = input_length;
			if (add_checksum) {
				output_length += 2;
			}
			output = new byte[output_length];

			int i;
			int j = 0;
			// Checksum byte 0 XORs the bytes at even positions and byte 1 those at odd positions;
			// checkver does the same over the output, which is the plain data when decoding.
			byte[] checksum = new byte[2];
			byte[] checkver = new byte[2];
			for (i = 0; i < input_length; i++) {
				// The key repeats over the input: with key "AB" (0x41, 0x42) and input 0x41 0x42
				// 0x43, j runs 0, 1, 0 and the output is 0x00 0x00 0x02.
				output[i] = (byte)(input[i] ^ k[j]);
				if (add_checksum) {
					// The checksum is taken from the input before keying, so for 0x41 0x42 0x43 it
					// is 0x41^0x43 = 0x02 and 0x42.
					checksum[i%2] = (byte)(input[i] ^ checksum[i%2]);
				}
				if (check_checksum) {
					checkver[i%2] = (byte)(output[i] ^ checkver[i%2]);
				}
				j = (j + 1) % k_length;
			}
			if (check_checksum) {
				// The stored pair is compared with one rebuilt from the decoded bytes, so data
				// produced with add_checksum and the same key passes here.
				if (input[input_length] != checkver[0] || input[input_length+1] != checkver[1]) {
					return false;
				}
			}
			if (add_checksum) {
				// The checksum is appended as is, not XORed with the key.
				output [input_length] = checksum [0];
				output [input_length+1] = checksum [1];
			}
			return true;
		}
		public static bool XorBytes(string key, byte[] input, out string output, bool add_checksum, bool check_checksum)
		{
			output = "";
			byte[] tmp;
			bool ret;
			ret = XorBytes(key, input, out tmp, add_checksum, check_checksum);
			if (ret) {
				// Encoding.ASCII turns bytes above 0x7F into '?', so XOR results with the high bit
				// set do not survive this string form unchanged.
				output = Encoding.ASCII.GetString(tmp);
			}
			return ret;
		}
		public static bool XorBytes (string key, string input, out byte[] output, bool add_checksum, bool check_checksum)
		{
			// Characters outside ASCII become '?' before XORing.
			byte[] input_bytes = Encoding.ASCII.GetBytes(input);
			return XorBytes (key, input_bytes, out output, add_checksum, check_checksum);
		}
		public static bool XorBytes (string key, string input, out string output, bool add_checksum, bool check_checksum)
		{
			output = "";
			byte[] input_bytes = Encoding.ASCII.GetBytes(input);
			byte[] tmp;
			bool ret;

			ret = XorBytes(key, input_bytes, out tmp, add_checksum, check_checksum);
			if (ret) {
				output = Encoding.ASCII.GetString (tmp);
			}
			return ret;
		}
		
		// recursive encryption of dirs
		public static void XorDir (string key, string src, string dst, bool recurse)
		{
			try {
				// Creation failures are ignored; if dst is then missing, each XorFile call fails
				// to create its output and returns false.
				System.IO.Directory.CreateDirectory (dst);
			} catch {
			}
			try {
				// One catch covers the whole file loop, so an exception from listing or from a
				// XorFile call skips the rest of this directory's files while subdirectories are
				// still processed.
				string[] list = System.IO.Directory.GetFiles (src);
				foreach (string filename in list) {
					string b_filename;
					b_filename = System.IO.Path.GetFileName (filename);
					EncryptionHelpers.XorFile (key, filename, dst + "/" + b_filename);
				}
			} catch {
			}

			if (!recurse) {
				return;
			}

			{
				string[] dirs;
				try {
					dirs = System.IO.Directory.GetDirectories (src);
					foreach (string dir in dirs) {
						string b_dir;
						b_dir = System.IO.Path.GetFileName (dir);
						b_dir = dst + "/" + b_dir;
						try {
							System.IO.Directory.CreateDirectory (b_dir);
						} catch {

						}
						// Each subdirectory gets a recursive call with recurse true, so the
						// mirrored tree is as deep as the source.
						EncryptionHelpers.XorDir (key, dir, b_dir, true);
					}
				} catch {
				}
			}

			return;
		}
		
		// actual work: encrypt file
		public static bool XorFile(string key, string input_file, string output_file) 
		{
			byte next;
			byte b;
			byte[] key_bytes;
			int key_length, key_index;
			
			// Rejecting an empty key keeps the modulo by key_length below from dividing by zero.
			if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(input_file) || string.IsNullOrEmpty(output_file)) {
				return false;
			}
			
			FileStream input_handle;
			try {
				input_handle = new FileStream(input_file, FileMode.Open, FileAccess.Read);
			} catch {
				return false;
			}

			FileStream output_handle;
			try {
				output_handle = new FileStream(output_file, FileMode.Create);
			} catch {
				// The input stream is closed here because nothing else closes it once the output
				// cannot be created.
				input_handle.Close();
				return false;
			}

			BinaryReader reader = new BinaryReader (input_handle);
			key_index = 0;
			key_bytes = Encoding.ASCII.GetBytes(key);
			key_length = key_bytes.GetLength(0);
			while (true) {
				try {
					// ReadByte throws at end of stream; that exception, like any other read
					// failure, ends the loop, and the method still returns true.
					next = reader.ReadByte ();
				} catch {
					break;
				}
				b = (byte)(next ^ key_bytes[key_index]);
				// The next index depends on the read and the written byte: with key "AB", reading
				// 0x41 writes 0x00 and the index becomes (0 + 0x00 + 0x41 + 1) % 2 = 0. A second
				// pass sees the same sum b + next, so it follows the same index sequence.
				key_index += b + next;
				key_index = (key_index + 1) % key_length;

				output_handle.WriteByte (b);
			}
			
			input_handle.Close ();
			output_handle.Close ();
			
			return true;
		}
	}
}
