using System;
using System.IO;
using System.Linq;
using ZalmeTro.Models;
using Microsoft.EntityFrameworkCore;

namespace ZalmeTro.Data
{
    /// <summary>
    /// Built only through the parameterless constructor, so each instance takes its provider and
    /// file path from OnConfiguring rather than from injected options.
    /// </summary>
    public class AppDbContext : DbContext
    {
        /// <summary>
        /// Each set property calls Set&lt;T&gt;() on every access instead of holding a field, so
        /// none can be reassigned. By EF convention the property names also become table names,
        /// which the literal names in EjecutarMigracionesSeguras ("Configuraciones", "Articulos",
        /// "ArticuloVariantes", "MovimientosCaja") depend on.
        /// </summary>
        public DbSet<Articulo> Articulos => Set<Articulo>();
        public DbSet<ArticuloVariante> ArticuloVariantes => Set<ArticuloVariante>();
        public DbSet<Categoria> Categorias => Set<Categoria>();
        public DbSet<Marca> Marcas => Set<Marca>();
        public DbSet<Temporada> Temporadas => Set<Temporada>();
        public DbSet<Cliente> Clientes => Set<Cliente>();
        public DbSet<Venta> Ventas => Set<Venta>();
        public DbSet<DetalleVenta> DetalleVentas => Set<DetalleVenta>();
        public DbSet<CajaSesion> CajaSesiones => Set<CajaSesion>();
        /// <summary>
        /// The table name "MovimientosCaja" comes from this property name and is what EnsureColumn
        /// alters for VentaId; renaming the property breaks that step.
        /// </summary>
        public DbSet<MovimientoCaja> MovimientosCaja => Set<MovimientoCaja>();
        public DbSet<Usuario> Usuarios => Set<Usuario>();
        public DbSet<ConfiguracionComercio> Configuraciones => Set<ConfiguracionComercio>();

        // Ruta de persistencia persistente y no volátil
        public static string DbPath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
            "ZalmeTro", 
            "zalmetro.db");

        /// <summary>
        /// No options are accepted, so tests or callers cannot point this context at another
        /// database without changing OnConfiguring.
        /// </summary>
        public AppDbContext() { }

        /// <summary>
        /// Runs each time a context instance is first used, so the folder check below repeats per
        /// instance; it is cheap when the folder exists.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // GetDirectoryName can return null or empty for a bare root path, hence the guard
            // before creating anything.
            var directory = Path.GetDirectoryName(DbPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                // SQLite creates a missing database file but not missing folders, so without this
                // the first open on a new machine would fail.
                Directory.CreateDirectory(directory);
            }
            // The path goes into the connection string as is, so the context always uses the same
            // file the static DbPath reports.
            optionsBuilder.UseSqlite($"Data Source={DbPath}");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The base call keeps EF's conventional mapping; the calls below only add or override
            // these three relationships.
            base.OnModelCreating(modelBuilder);

            // Deleting an Articulo also deletes all its ArticuloVariante rows through the
            // ArticuloId foreign key.
            modelBuilder.Entity<Articulo>()
                .HasMany(a => a.Variantes)
                .WithOne(v => v.Articulo)
                .HasForeignKey(v => v.ArticuloId)
                .OnDelete(DeleteBehavior.Cascade);

            // Deleting a Venta removes its DetalleVenta lines, so a sale and its lines are never
            // left half deleted.
            modelBuilder.Entity<Venta>()
                .HasMany(v => v.Detalles)
                .WithOne(d => d.Venta)
                .HasForeignKey(d => d.VentaId)
                .OnDelete(DeleteBehavior.Cascade);

            // Deleting a CajaSesion removes every MovimientoCaja tied to it by CajaSesionId.
            modelBuilder.Entity<CajaSesion>()
                .HasMany(c => c.Movimientos)
                .WithOne(m => m.CajaSesion)
                .HasForeignKey(m => m.CajaSesionId)
                .OnDelete(DeleteBehavior.Cascade);
        }

        /// <summary>
        /// Each seed group runs only when its guard table is empty, so calling this at every start
        /// adds nothing once data exists. Categories guard categories, brands and articles
        /// together: if Categorias has rows, none of those three are seeded even when the others
        /// are empty.
        /// </summary>
        public static void SeedInitialData(AppDbContext db)
        {
            // 0. Inicializar Usuarios por defecto (si no existen)
            if (!db.Usuarios.Any())
            {
                // Both default users start with the password "1234", each under its own salted
                // hash (Usuario.CrearHash), which the login checks with Usuario.VerificarPassword.
                db.Usuarios.AddRange(
                    new Usuario { NombreCompleto = "Administrador", Username = "admin", PasswordHash = Usuario.CrearHash("1234"), Rol = "Administrador" },
                    new Usuario { NombreCompleto = "Vendedor Mostrador", Username = "caja", PasswordHash = Usuario.CrearHash("1234"), Rol = "Cajero" }
                );
                // Saved per block so a later block failing does not roll back the users already
                // written.
                db.SaveChanges();
            }

            // 0.5 Inicializar Configuración de Comercio por defecto
            if (!db.Configuraciones.Any())
            {
                // Only one configuration row is created; the AnchoTicket value "80mm" is stored as
                // text, not as a number.
                db.Configuraciones.Add(new ConfiguracionComercio
                {
                    NombreComercio = "ZalmeTro & Boutique",
                    CUIT = "30-00000000-0",
                    Direccion = "Av. Ejemplo 100, CABA",
                    Telefono = "11 0000-0000",
                    MensajePieTicket = "¡Gracias por tu compra! Cambios dentro de los 30 días con ticket y etiqueta.",
                    AnchoTicket = "80mm"
                });
                db.SaveChanges();
            }

            // 1. Inicializar Categorías de Indumentaria (si no existen)
            if (!db.Categorias.Any())
            {
                // Kept in local variables because the articles below read their generated Ids
                // after saving.
                var catRemeras = new Categoria { Nombre = "Remeras & Tops", Descripcion = "Remeras de algodón, musculosas, chombas" };
                var catJeans = new Categoria { Nombre = "Jeans & Denim", Descripcion = "Pantalones de jean, chupines, wide leg, mom fit" };
                var catPantalones = new Categoria { Nombre = "Pantalones & Bermudas", Descripcion = "Pantalones de vestir, joggers, shorts" };
                var catBuzos = new Categoria { Nombre = "Buzos & Hoodies", Descripcion = "Buzos de frisa, canguro, cuello redondo" };
                var catCamisas = new Categoria { Nombre = "Camisas & Blusas", Descripcion = "Camisas de lino, poplín, blusas de fiesta" };
                var catCamperas = new Categoria { Nombre = "Camperas & Abrigos", Descripcion = "Camperas infladas, de cuero, trenchs, sacos" };
                var catVestidos = new Categoria { Nombre = "Vestidos & Monos", Descripcion = "Vestidos cortos, largos, monos estampados" };
                var catCalzado = new Categoria { Nombre = "Calzado & Zapatillas", Descripcion = "Zapatillas urbanas, borcegos, sandalias, botas" };
                var catAccesorios = new Categoria { Nombre = "Accesorios & Marroquinería", Descripcion = "Cinturones, gorras, carteras, medias" };

                db.Categorias.AddRange(catRemeras, catJeans, catPantalones, catBuzos, catCamisas, catCamperas, catVestidos, catCalzado, catAccesorios);
                // Saving here makes EF fill each category's generated Id; the articles below copy
                // catRemeras.Id and others, which would still hold the default before this call.
                db.SaveChanges();

                // Marcas de ejemplo
                var mTaverniti = new Marca { Nombre = "Taverniti" };
                var mBowen = new Marca { Nombre = "Bowen" };
                var mKosiuko = new Marca { Nombre = "Kosiuko" };
                var mWanama = new Marca { Nombre = "Wanama" };
                var mLevis = new Marca { Nombre = "Levi's" };
                var mZara = new Marca { Nombre = "Zara" };
                var mAdidas = new Marca { Nombre = "Adidas Originals" };
                var mPropia = new Marca { Nombre = "Marca Propia / Confección" };
                // Same reason as the categories: brands are saved first so mPropia.Id, mKosiuko.Id
                // and the rest are set before the articles use them as MarcaId.
                db.Marcas.AddRange(mTaverniti, mBowen, mKosiuko, mWanama, mLevis, mZara, mAdidas, mPropia);
                db.SaveChanges();

                // 2. Artículos de Indumentaria con Variantes (Talle/Color separados por SKU/Barcode)
                
                // Articulo 1: Remera Oversize Premium (Talles S, M, L, XL - Colores Negro, Blanco)
                var remOversize = new Articulo
                {
                    CodigoEstilo = "REM-OVS-01",
                    Descripcion = "Remera Oversize Heavy Cotton 'Tokyo' 100% Algodón Peinado",
                    CategoriaId = catRemeras.Id,
                    MarcaId = mPropia.Id,
                    Temporada = "Verano 2026",
                    Genero = "Unisex",
                    PrecioCosto = 9500.00m, PorcentajeGanancia = 100m, PrecioVenta = 19000.00m, PrecioMayorista = 15000.00m,
                    Variantes = new System.Collections.Generic.List<ArticuloVariante>
                    {
                        new ArticuloVariante { CodigoBarras = "7791001001011", SKU = "REM-OVS-01-S-NEG", Talle = "S", Color = "Negro", StockActual = 8, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7791001001028", SKU = "REM-OVS-01-M-NEG", Talle = "M", Color = "Negro", StockActual = 15, StockMinimo = 3 },
                        new ArticuloVariante { CodigoBarras = "7791001001035", SKU = "REM-OVS-01-L-NEG", Talle = "L", Color = "Negro", StockActual = 12, StockMinimo = 3 },
                        new ArticuloVariante { CodigoBarras = "7791001001042", SKU = "REM-OVS-01-XL-NEG", Talle = "XL", Color = "Negro", StockActual = 6, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7791001001059", SKU = "REM-OVS-01-S-BLA", Talle = "S", Color = "Blanco", StockActual = 5, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7791001001066", SKU = "REM-OVS-01-M-BLA", Talle = "M", Color = "Blanco", StockActual = 10, StockMinimo = 3 },
                        new ArticuloVariante { CodigoBarras = "7791001001073", SKU = "REM-OVS-01-L-BLA", Talle = "L", Color = "Blanco", StockActual = 8, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7791001001080", SKU = "REM-OVS-01-M-BEI", Talle = "M", Color = "Beige", StockActual = 7, StockMinimo = 2 }
                    }
                };

                // Articulo 2: Pantalón Jean Wide Leg (Talles 36, 38, 40, 42, 44 - Color Celeste)
                var jeanWide = new Articulo
                {
                    CodigoEstilo = "JEAN-WID-02",
                    Descripcion = "Pantalón Jean Wide Leg Tiro Alto Celeste Gastado",
                    CategoriaId = catJeans.Id,
                    MarcaId = mKosiuko.Id,
                    Temporada = "Colección 2026",
                    Genero = "Mujer",
                    PrecioCosto = 24000.00m, PorcentajeGanancia = 100m, PrecioVenta = 48000.00m, PrecioMayorista = 38000.00m,
                    Variantes = new System.Collections.Generic.List<ArticuloVariante>
                    {
                        new ArticuloVariante { CodigoBarras = "7792002001014", SKU = "JEAN-WID-36-CEL", Talle = "36", Color = "Celeste Gastado", StockActual = 4, StockMinimo = 1 },
                        new ArticuloVariante { CodigoBarras = "7792002001021", SKU = "JEAN-WID-38-CEL", Talle = "38", Color = "Celeste Gastado", StockActual = 8, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7792002001038", SKU = "JEAN-WID-40-CEL", Talle = "40", Color = "Celeste Gastado", StockActual = 10, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7792002001045", SKU = "JEAN-WID-42-CEL", Talle = "42", Color = "Celeste Gastado", StockActual = 6, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7792002001052", SKU = "JEAN-WID-44-CEL", Talle = "44", Color = "Celeste Gastado", StockActual = 3, StockMinimo = 1 }
                    }
                };

                // Articulo 3: Buzo Canguro Unisex (Talles S, M, L, XL - Colores Gris, Negro)
                var buzoHoodie = new Articulo
                {
                    CodigoEstilo = "BUZO-CAN-03",
                    Descripcion = "Buzo Hoodie Frisa Invisible Canguro Unisex Premium",
                    CategoriaId = catBuzos.Id,
                    MarcaId = mBowen.Id,
                    Temporada = "Invierno 2026",
                    Genero = "Unisex",
                    PrecioCosto = 28000.00m, PorcentajeGanancia = 90m, PrecioVenta = 53000.00m, PrecioMayorista = 42000.00m,
                    Variantes = new System.Collections.Generic.List<ArticuloVariante>
                    {
                        new ArticuloVariante { CodigoBarras = "7793003001017", SKU = "BUZO-CAN-S-NEG", Talle = "S", Color = "Negro", StockActual = 5, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7793003001024", SKU = "BUZO-CAN-M-NEG", Talle = "M", Color = "Negro", StockActual = 12, StockMinimo = 3 },
                        new ArticuloVariante { CodigoBarras = "7793003001031", SKU = "BUZO-CAN-L-NEG", Talle = "L", Color = "Negro", StockActual = 9, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7793003001048", SKU = "BUZO-CAN-M-GRI", Talle = "M", Color = "Gris Melange", StockActual = 8, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7793003001055", SKU = "BUZO-CAN-L-GRI", Talle = "L", Color = "Gris Melange", StockActual = 7, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7793003001062", SKU = "BUZO-CAN-XL-GRI", Talle = "XL", Color = "Gris Melange", StockActual = 4, StockMinimo = 1 }
                    }
                };

                // Articulo 4: Camisa Lino Premium (Talles M, L - Blanco, Azul)
                var camisaLino = new Articulo
                {
                    CodigoEstilo = "CAM-LIN-04",
                    Descripcion = "Camisa Lino Cuello Mao Manga Larga",
                    CategoriaId = catCamisas.Id,
                    MarcaId = mTaverniti.Id,
                    Temporada = "Verano 2026",
                    Genero = "Hombre",
                    PrecioCosto = 22000.00m, PorcentajeGanancia = 95m, PrecioVenta = 43000.00m, PrecioMayorista = 34000.00m,
                    Variantes = new System.Collections.Generic.List<ArticuloVariante>
                    {
                        new ArticuloVariante { CodigoBarras = "7794004001010", SKU = "CAM-LIN-M-BLA", Talle = "M", Color = "Blanco", StockActual = 6, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7794004001027", SKU = "CAM-LIN-L-BLA", Talle = "L", Color = "Blanco", StockActual = 8, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7794004001034", SKU = "CAM-LIN-M-AZU", Talle = "M", Color = "Azul Marino", StockActual = 5, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7794004001041", SKU = "CAM-LIN-L-AZU", Talle = "L", Color = "Azul Marino", StockActual = 6, StockMinimo = 2 }
                    }
                };

                // Articulo 5: Zapatillas Urbanas Premium (Talles 38 al 42 - Blanco, Negro)
                var zapatilla = new Articulo
                {
                    CodigoEstilo = "ZAP-URB-05",
                    Descripcion = "Zapatillas Urbanas Cuero Sintético Suela Chunky",
                    CategoriaId = catCalzado.Id,
                    MarcaId = mAdidas.Id,
                    Temporada = "Permanente",
                    Genero = "Unisex",
                    PrecioCosto = 38000.00m, PorcentajeGanancia = 85m, PrecioVenta = 70000.00m, PrecioMayorista = 55000.00m,
                    Variantes = new System.Collections.Generic.List<ArticuloVariante>
                    {
                        new ArticuloVariante { CodigoBarras = "7795005001013", SKU = "ZAP-URB-38-BLA", Talle = "38", Color = "Blanco", StockActual = 3, StockMinimo = 1 },
                        new ArticuloVariante { CodigoBarras = "7795005001020", SKU = "ZAP-URB-39-BLA", Talle = "39", Color = "Blanco", StockActual = 5, StockMinimo = 1 },
                        new ArticuloVariante { CodigoBarras = "7795005001037", SKU = "ZAP-URB-40-BLA", Talle = "40", Color = "Blanco", StockActual = 7, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7795005001044", SKU = "ZAP-URB-41-BLA", Talle = "41", Color = "Blanco", StockActual = 6, StockMinimo = 2 },
                        new ArticuloVariante { CodigoBarras = "7795005001051", SKU = "ZAP-URB-42-BLA", Talle = "42", Color = "Blanco", StockActual = 4, StockMinimo = 1 },
                        new ArticuloVariante { CodigoBarras = "7795005001068", SKU = "ZAP-URB-41-NEG", Talle = "41", Color = "Negro", StockActual = 4, StockMinimo = 1 },
                        new ArticuloVariante { CodigoBarras = "7795005001075", SKU = "ZAP-URB-42-NEG", Talle = "42", Color = "Negro", StockActual = 5, StockMinimo = 1 }
                    }
                };

                // Variants are only reachable through each article's Variantes list; adding the
                // articles makes EF insert the variants too and set their ArticuloId from the
                // relationship, all in this one SaveChanges.
                db.Articulos.AddRange(remOversize, jeanWide, buzoHoodie, camisaLino, zapatilla);
                db.SaveChanges();
            }

            // 3. Inicializar Clientes de Prueba (si no existen)
            if (!db.Clientes.Any())
            {
                // The counter customer has DNI "0" and PermiteFiado false; it has no phone,
                // address or credit limit set here.
                var cMostrador = new Cliente { NombreCompleto = "Cliente Mostrador (Final)", DNI = "0", PermiteFiado = false };
                var cMartina = new Cliente { NombreCompleto = "Clienta Ejemplo Uno", Telefono = "11-0000-0001", DNI = "00.000.001", Direccion = "Palermo Soho", LimiteCredito = 200000.00m, SaldoCuentaCorriente = 0.00m };
                // Seeded with a balance of 48000 against a limit of 150000, so the demo data
                // starts with one customer carrying an open balance.
                var cFederico = new Cliente { NombreCompleto = "Cliente Ejemplo Dos", Telefono = "11-0000-0002", DNI = "00.000.002", Direccion = "Recoleta", LimiteCredito = 150000.00m, SaldoCuentaCorriente = 48000.00m };

                db.Clientes.AddRange(cMostrador, cMartina, cFederico);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Each listed column is added only when its table lacks it, so this can run at every start
        /// on both new and older files. Any exception escaping EnsureColumn is swallowed by the
        /// outer catch so startup continues.
        /// </summary>
        public static void EjecutarMigracionesSeguras(AppDbContext db)
        {
            try
            {
                // For a Configuraciones table without ImpresoraTickets, SQLite adds the column and
                // every existing row reads 'Default'; new rows written through EF get whatever the
                // entity holds.
                EnsureColumn(db, "Configuraciones", "ImpresoraTickets", "TEXT DEFAULT 'Default'");
                EnsureColumn(db, "Configuraciones", "ImpresoraEtiquetas", "TEXT DEFAULT 'Default'");
                EnsureColumn(db, "Configuraciones", "FormatoEtiqueta", "TEXT DEFAULT '50x30mm'");
                // Booleans are added as INTEGER with 1 or 0 defaults, matching how SQLite stores
                // them.
                EnsureColumn(db, "Configuraciones", "PermitirVentasSinStock", "INTEGER DEFAULT 1");
                EnsureColumn(db, "Configuraciones", "PantallaCompleta", "INTEGER DEFAULT 0");
                EnsureColumn(db, "Configuraciones", "ImpresoraA4", "TEXT DEFAULT 'Default'");
                // The default text is a literal inside the SQL, so a single quote in it would have
                // to be doubled to keep the statement valid.
                EnsureColumn(db, "Configuraciones", "PoliticaCambios", "TEXT DEFAULT 'Cambios dentro de los 30 días con ticket y prenda en perfecto estado con etiqueta puesta.'");
                EnsureColumn(db, "Configuraciones", "HabilitarTiendaOnline", "INTEGER DEFAULT 0");
                EnsureColumn(db, "Configuraciones", "AliasTienda", "TEXT DEFAULT ''");
                EnsureColumn(db, "Configuraciones", "LogoTiendaUrl", "TEXT DEFAULT ''");
                EnsureColumn(db, "Configuraciones", "BannerTiendaUrl", "TEXT DEFAULT ''");
                EnsureColumn(db, "Configuraciones", "MensajeBienvenidaTienda", "TEXT DEFAULT ''");
                EnsureColumn(db, "Configuraciones", "WhatsappTienda", "TEXT DEFAULT ''");
                EnsureColumn(db, "Configuraciones", "RubroTienda", "TEXT DEFAULT 'Indumentaria'");
                // Defaults for existing articles: published in the store, not featured, empty
                // photo URL, wholesale price 0 and active.
                EnsureColumn(db, "Articulos", "PublicarEnTienda", "INTEGER DEFAULT 1");
                EnsureColumn(db, "Articulos", "DestacadoEnTienda", "INTEGER DEFAULT 0");
                EnsureColumn(db, "Articulos", "FotoUrl", "TEXT DEFAULT ''");
                EnsureColumn(db, "Articulos", "PrecioMayorista", "REAL DEFAULT 0");
                EnsureColumn(db, "Articulos", "Activo", "INTEGER DEFAULT 1");
                // 0 for every existing variant, which the model reads as "inherits the article's
                // price"; PrecioEspecifico is not nullable, so a NULL would fail every variant read.
                EnsureColumn(db, "ArticuloVariantes", "PrecioEspecifico", "REAL DEFAULT 0");
                // Existing variants default to active, just as existing articles do above.
                EnsureColumn(db, "ArticuloVariantes", "Activo", "INTEGER DEFAULT 1");
                // Added as nullable with no default, so existing cash movements get NULL, meaning
                // no linked sale.
                EnsureColumn(db, "MovimientosCaja", "VentaId", "INTEGER NULL");
            }
            catch { }
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any quote inside it, e.g. a"b becomes "a""b";
        /// null becomes "". Only table and column names go through it, while typeDefinition is
        /// inserted verbatim.
        /// </summary>
        private static string QuoteIdentifier(string name) => "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";

        private static void EnsureColumn(AppDbContext db, string table, string column, string typeDefinition)
        {
            try
            {
                // The context's own connection is reused here, so the ALTER runs on the same
                // SQLite file the context is configured for. It is opened only if it is not
                // already open, and left to the context to dispose, so seeding can use it after.
                var conn = db.Database.GetDbConnection();
                if (conn.State != System.Data.ConnectionState.Open) conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = $"PRAGMA table_info({QuoteIdentifier(table)});";
                    bool exists = false;
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Stops at the first match; an empty result for an unknown table leaves
                        // exists false.
                        while (reader.Read())
                        {
                            var colName = reader["name"]?.ToString();
                            // Compared without case because SQLite treats identifiers
                            // case-insensitively, so "activo" would already satisfy "Activo" and a
                            // second ALTER would fail.
                            if (string.Equals(colName, column, StringComparison.OrdinalIgnoreCase))
                            {
                                exists = true;
                                break;
                            }
                        }
                    }
                    // The reader's using block has closed it by now, so the ALTER runs on the
                    // connection with no open reader.
                    if (!exists)
                    {
                        using var alterCmd = conn.CreateCommand();
                        // ADD COLUMN appends at the end of the table, and SQLite fills existing
                        // rows with the DEFAULT in typeDefinition, or NULL when none is given.
                        alterCmd.CommandText = $"ALTER TABLE {QuoteIdentifier(table)} ADD COLUMN {QuoteIdentifier(column)} {typeDefinition};";
                        alterCmd.ExecuteNonQuery();
                    }
                }
            }
            catch { }
        }
    }
}
