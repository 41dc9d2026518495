using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Sp.Agent.Core;

namespace Sp.Agent.Local.Core.Stores
{
    /// <summary>
    /// The bodies of the stores' protected members, each written once; the method ids of all five
    /// stores point at the body of their purpose. The root of a store is the path it was last
    /// mounted at, else the root path it was built with; a product's folder is
    /// root/name/version, and a licence is the file &lt;activation key&gt;.lic in it.
    /// </summary>
    internal static class StoreBodies
    {
        /// <summary>
        /// The name of the probe file that Verify writes and reads back; it is no licence.
        /// </summary>
        private const string ProbeFileName = "store.probe";

        /// <summary>
        /// The body of each method id, called with the instance and the arguments.
        /// </summary>
        internal static readonly Dictionary<string, Func<object, object[], object>> ById = new Dictionary<string, Func<object, object[], object>>();

        /// <summary>
        /// The path that each store was last mounted at.
        /// </summary>
        private static readonly ConditionalWeakTable<object, string> MountedRoots = new ConditionalWeakTable<object, string>();

        static StoreBodies()
        {
            // The ids of each purpose are listed in the order LocalProductStore, Stores.LocalFileStore,
            // cf.LocalFileStore, StoreByCB and lr2072_fensadex.
            Add((store, args) => Licences(store, args[0]),
                "057d5a4ffe0243faa762a2774a6042a3", "74b25c583bc24644a75c01e1977ae92c", "83fadd89b9154ed9a80265a2d7012ccd", "731f0d1dd45d4a24a5fc2c660f9b91b2", "fb721e9fd8de44508d54de924cd4805c");
            Add((store, args) => LicenceFiles((string) args[0]),
                "2d1a6af3b4014f0db87f70d570c8abe2", "1ec0c56167bf490f87aa83371da01701", "8d61371b10ff4e759a4bbf6b5893b346", "31e9545130e24f34a79ec3a3d116f619", "2f00a7af6a8e48e5a0d1c3b0858f36aa");
            Add((store, args) => ReadLicence((FileInfo) args[0]),
                "31c899043d0e4d79af6265b3bea20dcd", "1faae32aadea4ecfa28d41a5644b4469", "cff25e9d3b5b4343b4f85e23e222208b", "bffcd96e3694435b9fb29b4d7eb8f8b0", "0128bf5f24c34935bfe7830970a32480");
            Add((store, args) => File.Exists(LicenceFile(store, args[1], (string) args[0])),
                "5fea4282f3354490af7342096486698f", "eb3d947df7be4534acad55b93a39d864", "bac5d5df845b459e955134fece311e53", "8c31497531284ee2b7a3287356c6fd79", "e58e40fa81da4c87910d0579e1695fc0");
            Run((store, args) => Write(store, (byte[]) args[0], (string) args[1], args[2]),
                "9487144ba82f410cbe988c29037d7878", "8583482f005e4bf5b4423753645e0f45", "12cfe3e38a2342d7b4549eb2b08f7e23", "284131bafa23462e9b3858812f79b38a", "e52b259272df4683ba3b3e0782163d6e");
            // The store path and the plain path are both the root.
            Add((store, args) => Root(store),
                "8e70f24e9ede4194b43f221d4f75e0ac", "ad1e057e6c624d9d8fc6a97aa3241386", "e2826ac22b54400a942e6600ef7c8f7f", "4bc09c5bdf21466ab24d57d141333476", "9c1487dadf9d41529566d0d310dd8119",
                "d3196d21e56749498e6f352db8035ad1", "62a7d698be4843efb06aa3547204d121", "6d464dcb7b2d40389f2a44776b50eb87", "a82e312f797340739c23edb2203e8d15", "1d984a68301f4f66815f726a29c9c273");
            Add((store, args) => Name(store) + " at " + Root(store),
                "812f833d8631406dab97d12c5ab639e9", "2a293214390d4432a4d081971b4749c5", "d6c879c64d8b4584bd8f4cf317cbc0e0", "9a1b18487598469fb142c7f3b6869ce5", "5e2036c93ea541638effa7d92ce56a37");
            Run((store, args) => Verify(store, args[0]),
                "6bd22b30033444bc8800a3a84a8c780d", "2cb40b1a8eaa4be8af7658ea812fa18c", "9b74755712f94cd5a3a50dc4b3d7128d", "766f657e91004728b0e1d01c5521323e", "c3e6309835fe47b6b443c22e626835c4");
            Add((store, args) => new DirectoryInfo(ProductFolder(store, args[0])),
                "1c6363e0c2554dec96b7fa25a18203d7", "1fcedfef04e940d8880c2d3c89678d90", "31cdef858ee74ed8ad2b8fc05cebc79e", "dc4f4819246445839387fcec60c86a75", "07f4bd2b335345299196e3d8abbc9875");
            Add((store, args) => ProbeFile(store, args[0]),
                "cc25295c5ead4a978292074c89c0de01", "67d7cd7aac394cf7a869cd2e3d53dc26", "39a2f06d47a84bae95fd7006129c3b77", "bd3eb5fad75749ceb7a171fe2f5234aa", "8504c5e41c2f4ebea0bf593e49374458");
            Add((store, args) => LicenceFiles(ProductFolder(store, args[0])).Any(),
                "c865954da9bd4c19bc45e421b19e7f89", "851a9be9cdbc4100b8db2e736c8c4885", "63e91a049c5546ff863aebcc67b8772a", "40444b0f94ac450fb3e4a2b02728573f", "3b8ea5a39170404da6204e4dfa7e2f13");
            // Removes the probe file, so that Uninitialize's non-recursive delete of the product's
            // folder succeeds only when nothing else is left in it.
            Run((store, args) => File.Delete(ProbeFile(store, args[0])),
                "dcf8e26749f34117b5b21b7c7deb1283", "b963aaf458f24dfd84482669a65726f9", "dd421c8e9ee84b939570ed2213119e3f", "26bbf4a34bc04ef9a6251488d15ae752", "de5f00b8bab74486aa788cae1ff4127d");
            Add((store, args) => Name(store),
                "eb2e5e557199477cb965bf3c24941eca", "ac9c4a18b0c64f2f9c2000af341342cc", "ecf78a6e83ea4c86a1812951f3dd9d55", "84f7b71a60a243f2b25395fa4e4b0351", "0e10df74cbdc4eb9af6a22cd19cd9e25");
            // The licence path and the writable licence path are both the product's folder.
            Add((store, args) => ProductFolder(store, args[0]),
                "a14cecbf3cc84c0ba5cae9c6c7229980", "f7da181400804626a563055567a2ac30", "dff23ed7606247a681908ac7ca501261", "9fa4b58817734574a2b5da479d3f72d3", "9c6a636aeab5407c975202b96873474c",
                "c515894202b7457b943ca6781e8a423c", "9da52e5580154fadb42b0fe7c350f2a7", "f2940d6ef4914c4e8f46f4675d230cba", "3aeb2b2947754efab9ad26496b30920e", "bff1b983d7984baeac97fc63932d5319");
            // A store built without a directory-initialization action makes the product's folder
            // itself on its first write.
            Add((store, args) => Field(store.GetType(), store, typeof(Action<DirectoryInfo>)) == null,
                "f82093a82cf54619a0a30a57d4127608", "8497235fadeb47529363a031adb7d2fe", "c92b62493cbb4e779a087625c13f2ac5", "7422cf291fa94d8b84db686a0bec7292", "bc46f28ac3b34715bf747702fa48ac00");
            Add((store, args) => LicenceFiles(OlderProductFolder(store, args[0])).Any(),
                "a56709dda80b4d509926092e38413430", "bec2a29e92a5423391c3c66ad7870706", "4b1682d0d84f4b3bbed7fa039ded5813", "d58005e7d69c4c7dabd73735750b6a0f", "b8261421bf1448e18a87d5646a8f68e3");
            Run((store, args) => Migrate(store, args[0]),
                "bd8f5b666a7c4289a20ebe52fdb8dd3e", "f9435f2574c9454f9cbc1f4bb5b74df6", "e4e3ebe114104eb4a2418934c38a7e5a", "426e90d024134f18842a41ff30c6769f", "f185923fa24a41eeadf9a6f668954e65");
            Add((store, args) => Path.Combine(ProductFolder(store, args[0]), (string) args[1]),
                "a427af2a4a0e4b8d8c26754a0f886499", "6eea912e5f574ef1ab6932835b3164e4", "74d2d17f75b545bcb7bc54150bd5d765", "f3e23a934c9f44999535e49bc080e5df", "6588b3743dcc4238be2e1037abd58726");
            Run((store, args) => Mount(store, (string) args[0]),
                "e35304dd134f43f1b5866eb62770fac2", "b491a5d9bebe4ce2b3752d73912c1f24", "03fdea9baea44022b4c7d98450ad7f30", "02ec486ed7fa48ef834516c9bd2f577d", "dc2adf75c4514035bf787493fcf5f88c");
            // StreamExtensions.ToByteArray.
            Add((store, args) => RemainingBytes((Stream) args[0]), "f78aa98a2b0340bca5841170da345fad");
        }

        private static void Add(Func<object, object[], object> body, params string[] methodIds)
        {
            foreach (var methodId in methodIds)
            {
                ById.Add(methodId, body);
            }
        }

        private static void Run(Action<object, object[]> body, params string[] methodIds)
        {
            Add((store, args) =>
            {
                body(store, args);
                return null;
            }, methodIds);
        }

        /// <summary>
        /// Reads the one field of the field type that the class declares; the stores keep their root
        /// path in their base class and their actions in their own class.
        /// </summary>
        private static object Field(Type type, object store, Type fieldType)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Single(field => field.FieldType == fieldType)
                .GetValue(store);
        }

        private static string Name(object store)
        {
            return store.GetType().Name;
        }

        private static string Root(object store)
        {
            return MountedRoots.TryGetValue(store, out var root) ? root : (string) Field(store.GetType().BaseType, store, typeof(string));
        }

        /// <summary>
        /// The folder of the older layout, where a product's licences lay before its version was
        /// part of the path.
        /// </summary>
        private static string OlderProductFolder(object store, object productId)
        {
            return Path.Combine(Root(store), ((IProductIdentifier) productId).Name);
        }

        private static string ProductFolder(object store, object productId)
        {
            return Path.Combine(OlderProductFolder(store, productId), ((IProductIdentifier) productId).Version);
        }

        private static string LicenceFile(object store, object productId, string activationKey)
        {
            return Path.Combine(ProductFolder(store, productId), activationKey + ".lic");
        }

        private static string ProbeFile(object store, object productId)
        {
            return Path.Combine(ProductFolder(store, productId), ProbeFileName);
        }

        private static IEnumerable<Tuple<string, byte[]>> Licences(object store, object productId)
        {
            return LicenceFiles(ProductFolder(store, productId)).Select(ReadLicence).ToList();
        }

        private static IEnumerable<FileInfo> LicenceFiles(string path)
        {
            var folder = new DirectoryInfo(path);
            return folder.Exists ? folder.GetFiles("*.lic") : Array.Empty<FileInfo>();
        }

        private static Tuple<string, byte[]> ReadLicence(FileInfo file)
        {
            return Tuple.Create(Path.GetFileNameWithoutExtension(file.Name), ReadShared(file.FullName));
        }

        /// <summary>
        /// Reads a file through StreamExtensions.ToByteArray, while other handles may write it.
        /// </summary>
        private static byte[] ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return stream.ToByteArray();
            }
        }

        private static void Write(object store, byte[] licenseData, string activationKey, object productId)
        {
            Directory.CreateDirectory(ProductFolder(store, productId));
            File.WriteAllBytes(LicenceFile(store, productId, activationKey), licenseData);
        }

        /// <summary>
        /// Writes fresh bytes into the probe file and reads them back; the probe file stays. A
        /// missing product folder fails with the I/O error of the write.
        /// </summary>
        private static void Verify(object store, object productId)
        {
            var probeFile = ProbeFile(store, productId);
            var written = Guid.NewGuid().ToByteArray();
            File.WriteAllBytes(probeFile, written);
            if (!ReadShared(probeFile).SequenceEqual(written))
            {
                throw new IOException("The store did not read back what was written to " + probeFile + ".");
            }
        }

        private static void Migrate(object store, object productId)
        {
            var folder = Directory.CreateDirectory(ProductFolder(store, productId));
            foreach (var file in LicenceFiles(OlderProductFolder(store, productId)))
            {
                file.MoveTo(Path.Combine(folder.FullName, file.Name));
            }
        }

        private static void Mount(object store, string path)
        {
            MountedRoots.AddOrUpdate(store, path);
            ((Action<string>) Field(store.GetType(), store, typeof(Action<string>)))?.Invoke(path);
        }

        /// <summary>
        /// The stream's bytes from its current position to its end.
        /// </summary>
        private static byte[] RemainingBytes(Stream stream)
        {
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
