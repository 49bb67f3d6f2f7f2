// Stand-in for the EF6 provider services that System.Data.SQLite.EF6 1.0.115.5 should give with
// System.Data.SQLite 2.0.4: a thin wrapper over the stock provider that mends what the two versions
// disagree on, and delegates everything else.
namespace System.Data.SQLite.EF6
{
    using System.Data.Common;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Xml;

    public class SQLiteProviderServicesWrapper : DbProviderServices
    {
        public static readonly SQLiteProviderServicesWrapper Instance = new SQLiteProviderServicesWrapper();

        private readonly DbProviderServices inner = (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            DbCommand command = inner.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            command.CommandText = command.CommandText.Replace("last_rows_affected()", "changes()");
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return inner.GetProviderManifestToken(connection);
        }

        // The stock manifest's constructor parses its token with a SQLiteConnection method that 2.0.4
        // no longer has; the manifest is built here the same way, with its default (ISO8601) options.
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            Type type = inner.GetType().Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest");
            object manifest = FormatterServices.GetUninitializedObject(type);
            XmlReader reader = (XmlReader)type.GetMethod("GetProviderManifest", flags).Invoke(null, null);
            typeof(DbXmlEnabledProviderManifest).GetConstructor(flags, null, new[] { typeof(XmlReader) }, null).Invoke(manifest, new object[] { reader });
            type.GetMethod("SetFromOptions", flags).Invoke(manifest, new object[] { null });
            return (DbProviderManifest)manifest;
        }
    }
}
