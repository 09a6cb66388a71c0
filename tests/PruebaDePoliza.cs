using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using MdlPolizasEmisionUI.Emision;
using MdlPolizasEmisionUI.Emision.Dialogos;
using Modulo_de_Emision_de_Polizas_y_Endosos;
using Utilidad.Enumeradores;

namespace Polizas.Tests
{
    // Lo común de las pruebas: la ventana principal y una póliza nueva hecha por su menú.
    public abstract class PruebaDePoliza : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own main window,
        /// disposed after it.
        /// </summary>
        protected readonly FrmPrincipal Principal = new FrmPrincipal(Program.Conexion());

        protected PruebaDePoliza()
        {
            Principal.Show();
        }

        public virtual void Dispose() => Principal.Dispose();

        // Nueva póliza por su menú: datos iniciales, intervinientes, un ítem (si tiene valor) y un broker.
        protected PolizaVista NuevaPoliza(Respuestas respuestas, double valor, double prima, int dias = 365, bool intervinientes = true,
            Ramos ramo = Ramos.Incendio, int asegurado = 101, string contrato = "CE")
        {
            // This is registered before CrearPoliza, which opens the dialog modally.
            respuestas.Con<DlgDatosInicialesDePoliza>(d =>
            {
                Respuestas.Control<TextBox>(d, "Negocio").Text = "Bodega de mercaderías";
                Respuestas.Control<DateTimePicker>(d, "Hasta").Value = DateTime.Today.AddDays(dias);
                // The contract type is set only for TransporteInternacional.
                if (ramo == Ramos.TransporteInternacional)
                    Respuestas.Control<ComboBox>(d, "TipoDeContrato").SelectedItem = contrato;
                return DialogResult.OK;
            });
            Principal.NuevoControl("POLNUE").CrearPoliza((int)ramo);
            // Last() takes the window just opened.
            var vista = Principal.MdiChildren.OfType<PolizaVista>().Last();
            foreach (var (interviniente, entidad) in intervinientes ? new[] { ("asegurado", asegurado), ("solicitante", 101), ("pagador", 101) } : new (string, int)[0])
                Respuestas.Control<ComboBox>(vista, interviniente).SelectedValue = entidad;
            // A valor of 0 leaves the policy without items.
            if (valor > 0)
                Fila(vista, "Items", ("descripcion", "Edificio"), ("valor", valor), ("prima", prima));
            Fila(vista, "PolizaBroker", ("broker", 201), ("tasa1", 15.0), ("tasa2", 15.0), ("porcentajeTasa1", 100.0), ("porcentajeTasa2", 100.0));
            return vista;
        }

        // La tabla elegida en la lista de la ventana, la que muestra la rejilla.
        protected static DataTable Tabla(PolizaVista vista, string tabla)
        {
            // Choosing a table in the list changes what the grid shows, so the grid's DataSource
            // is then that table.
            Respuestas.Control<ListBox>(vista, "Tablas").SelectedItem = tabla;
            return (DataTable)Respuestas.Control<DataGridView>(vista, "Rejilla").DataSource;
        }

        // Una fila nueva en la rejilla de la tabla elegida.
        protected static void Fila(PolizaVista vista, string tabla, params (string columna, object valor)[] valores)
        {
            var dt = Tabla(vista, tabla);
            // AgregarFila adds the row at the end, and the loop below fills that last row.
            Pulsar(vista, "AgregarFila");
            foreach (var (columna, valor) in valores)
                dt.Rows[dt.Rows.Count - 1][columna] = valor;
        }

        protected static void Pulsar(PolizaVista vista, string boton) => Respuestas.Control<ToolStrip>(vista, "Barra").Items[boton].PerformClick();

        protected static DataTable Consulta(string sql) => Program.Conexion().EjecutaString(sql).Tables[0];

        // Los comprobantes electrónicos escritos con el secuencial de la factura, el más reciente primero.
        protected static IEnumerable<XDocument> Comprobantes(string factura) => Directory.GetFiles("/var/lib/polizas/comprobantes", "*.xml")
            .OrderByDescending(File.GetLastWriteTime).Select(XDocument.Load).Where(x => x.Descendants("secuencial").First().Value == factura.Split('-')[2]);

        // Una póliza de Incendio emitida por su menú (ventana cerrada); devuelve su número.
        protected int PolizaEmitida(Respuestas respuestas, double valor, double prima, bool facturar = false)
        {
            var vista = NuevaPoliza(respuestas, valor, prima);
            Emitir(respuestas, vista, facturar);
            vista.Close();
            // The policy is found by status E and its sum insured, so Rows[0] needs a valor not
            // used by another emitted policy.
            return (int)Consulta("SELECT poliza FROM SOL_SEGURO_POLIZAS WHERE ramo = 3 AND status = 'E' AND suma_asegurada = " + valor).Rows[0][0];
        }

        // En la búsqueda abierta: Buscar, la fila de la póliza (del ramo, y del anexo si se da) y Seleccionar.
        protected void Elegir(int poliza, string anexo = null, string columnaPoliza = "numpoliza", string columnaRamo = "ramoId", int ramo = 3)
        {
            var busqueda = Principal.MdiChildren.OfType<Common_UI.Busqueda.Busqueda>().Last();
            Respuestas.Control<Button>(busqueda, "Buscar").PerformClick();
            // First() throws when no row matches. The poliza and ramo cells must hold int values
            // and anexo a string.
            var fila = busqueda.Resultados.Rows.Cast<DataGridViewRow>().First(r => (int)r.Cells[columnaPoliza].Value == poliza && (int)r.Cells[columnaRamo].Value == ramo
                && (anexo == null || (string)r.Cells["anexo"].Value == anexo));
            // Seleccionar acts on the current row.
            busqueda.Resultados.CurrentCell = fila.Cells[columnaPoliza];
            Respuestas.Control<Button>(busqueda, "Seleccionar").PerformClick();
        }

        // Guardar como final, sin facturar si no se pide; la impresión que sigue se acepta.
        protected static void Emitir(Respuestas respuestas, PolizaVista vista, bool facturar = false)
        {
            respuestas.Con<DlgTemporalFinal>(d =>
            {
                // radioButton2 saves the policy as final.
                d.radioButton2.Checked = true;
                d.checkBoxFacturar.Checked = facturar;
                return DialogResult.OK;
            }).Con<PrintPreviewDialog>(p => DialogResult.OK);
            Pulsar(vista, "Guardar");
        }
    }
}
