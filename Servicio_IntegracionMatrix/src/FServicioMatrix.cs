/*
 * Shows a service window with two grids: one keeps a row per device, keyed by a numeric
 * identifier, with its MAC, IP, last update time and text, and one logs events as a rolling list.
 * SetDispositivo updates a matching row in place or appends one, EliminarDispositivo removes the
 * row with a given identifier, and SetSuceso appends a timestamped event after trimming the
 * oldest. All three lock on the form instance.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Authentication;

using MySql;


using PGNucleo;

namespace Servicio_IntegracionMatrix
{
	public class FServicioMatrix : PGVentanaServicio
	{
		protected override void OnActualizarControles(PGNucleo.PGServicio servicio)
		{
			base.OnActualizarControles(servicio);
		}
		
		/// <summary>
		/// Row cap for the event grid; SetSuceso trims listaSucesos to it before each add.
		/// </summary>
		private int _NumMaximoSucesos = 100;
		
		public ComponentFactory.Krypton.Toolkit.KryptonDataGridView listaDispositivos;
		public ComponentFactory.Krypton.Toolkit.KryptonDataGridView listaSucesos;
		
		public FServicioMatrix()
		{
			InitializeComponent();
		}
		
		public void EliminarDispositivo(Int32 identificador)
		{
			// Every list update locks on the form itself, so these methods never interleave with
			// one another.
			lock(this)
			{
				foreach (DataGridViewRow item in listaDispositivos.Rows)
				{
					// The identifier is compared as the boxed int that SetDispositivo writes to
					// column 0.
					if((int)item.Cells[0].Value == identificador)
					{
						listaDispositivos.Rows.Remove(item);
						// Returning right after Remove keeps the foreach from going on over a
						// collection that has just changed.
						return;
					}
				}
			}
		}
		
		public void SetDispositivo(Int32 identificador,String direccionMAC,String direccionIP,String texto)
		{
			lock(this)
			{
				DateTime ahora = DateTime.Now;
				// The 24-hour "HH" keeps 13:05 and 01:05 apart.
				String Fecha = ahora.ToString("HH:mm:ss dd.MM.yyyy");
					
				foreach (DataGridViewRow item in listaDispositivos.Rows)
				{
					// A row whose identifier cell is still empty ends the search, and any matching
					// row after it is never reached.
					if ( item.Cells[0].Value == null)
						break;
					
					// The unboxing cast needs the cell to hold a boxed int; SetDispositivo always
					// stores one there.
					if((int)item.Cells[0].Value == identificador)
					{
						item.Cells[1].Value = direccionMAC;
						item.Cells[2].Value = direccionIP;
						item.Cells[3].Value = Fecha;
						item.Cells[4].Value = texto;
						return;
					}
				}
				
				// No row matched, so the device gets a new row at the end with the same five
				// columns.
				int posicion = listaDispositivos.Rows.Add();
				
				DataGridViewRow fila = listaDispositivos.Rows[posicion];
				// Cell order follows the column order set in InitializeComponent: Identificador,
				// then Column4 to Column7 for MAC, IP, time and text.
				fila.Cells[0].Value = identificador;
				fila.Cells[1].Value = direccionMAC;
				fila.Cells[2].Value = direccionIP;
				fila.Cells[3].Value = Fecha;
				fila.Cells[4].Value = texto;
			}
		}
		
		public void SetSuceso(String direccionMAC,String direccionIP,String texto)
		{
			lock(this)
			{
				DateTime ahora = DateTime.Now;
				// Events keep minute precision, while device rows also show seconds.
				String Fecha = ahora.ToString("HH:mm dd.MM.yyyy");
			
				// Drops the oldest rows until one slot is free, so after the add the log holds at
				// most _NumMaximoSucesos rows (100 gives rows 0..99).
				while (_NumMaximoSucesos <= listaSucesos.Rows.Count)
					listaSucesos.Rows.RemoveAt(0);
				
				int posicion = listaSucesos.Rows.Add();
				
				DataGridViewRow fila = listaSucesos.Rows[posicion];
				fila.Cells[0].Value = direccionMAC;
				fila.Cells[1].Value = direccionIP;
				fila.Cells[2].Value = Fecha;
				fila.Cells[3].Value = texto;
			}
		}

		#region Miembros de IDisposable

		/// <summary>
		/// Designer components are released only on an explicit Dispose, then the base window
		/// releases the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
		
		
		#region Código generado por el Diseñador de Windows Forms

		private System.ComponentModel.IContainer components; // required by designer
		
		private System.Windows.Forms.DataGridViewTextBoxColumn Identificador;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column4;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column5;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column6;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column7;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column8;

		/// <summary>
		/// Init and layout are suspended on the panels and grids before they are configured and
		/// resumed afterwards. The device grid goes into category NumPanel 0 and the event grid
		/// into NumPanel 1, and sizes and header texts come from the resource file.
		/// </summary>
		void InitializeComponent()
		{
			 System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicioMatrix));
			 PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
			 PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
			 this.listaDispositivos = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
			 this.listaSucesos = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
			 this.Identificador = new System.Windows.Forms.DataGridViewTextBoxColumn();
			 this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			 this.Column5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			 this.Column6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			 this.Column7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			 this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			 this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			 this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			 this.Column8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).BeginInit();
			 this.PanelCategoria1.SuspendLayout();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).BeginInit();
			 this.PanelCategoria2.SuspendLayout();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria3)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria4)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria5)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria6)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria7)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria8)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria9)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria10)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria11)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria12)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria13)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria14)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria15)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria16)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria17)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria18)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria19)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria20)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this._PanelFondo)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.listaDispositivos)).BeginInit();
			 ((System.ComponentModel.ISupportInitialize)(this.listaSucesos)).BeginInit();
			 this.SuspendLayout();
			 // 
			 // PanelCategoria1
			 // 
			 this.PanelCategoria1.Controls.Add(this.listaDispositivos);
			 // 
			 // PanelCategoria2
			 // 
			 this.PanelCategoria2.Controls.Add(this.listaSucesos);
			 // 
			 // listaDispositivos
			 // 
			 this.listaDispositivos.AllowUserToAddRows = false;
			 this.listaDispositivos.AllowUserToDeleteRows = false;
			 this.listaDispositivos.AllowUserToResizeRows = false;
			 this.listaDispositivos.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			 			this.Identificador,
			 			this.Column4,
			 			this.Column5,
			 			this.Column6,
			 			this.Column7});
			 resources.ApplyResources(this.listaDispositivos, "listaDispositivos");
			 this.listaDispositivos.Name = "listaDispositivos";
			 this.listaDispositivos.RowHeadersVisible = false;
			 // 
			 // listaSucesos
			 // 
			 this.listaSucesos.AllowUserToAddRows = false;
			 this.listaSucesos.AllowUserToDeleteRows = false;
			 this.listaSucesos.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			 			this.Column1,
			 			this.Column2,
			 			this.Column3,
			 			this.Column8});
			 resources.ApplyResources(this.listaSucesos, "listaSucesos");
			 this.listaSucesos.Name = "listaSucesos";
			 this.listaSucesos.ReadOnly = true;
			 this.listaSucesos.RowHeadersVisible = false;
			 // 
			 // Identificador
			 // 
			 resources.ApplyResources(this.Identificador, "Identificador");
			 this.Identificador.Name = "Identificador";
			 // 
			 // Column4
			 // 
			 resources.ApplyResources(this.Column4, "Column4");
			 this.Column4.Name = "Column4";
			 // 
			 // Column5
			 // 
			 resources.ApplyResources(this.Column5, "Column5");
			 this.Column5.Name = "Column5";
			 // 
			 // Column6
			 // 
			 resources.ApplyResources(this.Column6, "Column6");
			 this.Column6.Name = "Column6";
			 // 
			 // Column7
			 // 
			 this.Column7.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			 resources.ApplyResources(this.Column7, "Column7");
			 this.Column7.Name = "Column7";
			 // 
			 // Column1
			 // 
			 resources.ApplyResources(this.Column1, "Column1");
			 this.Column1.Name = "Column1";
			 this.Column1.ReadOnly = true;
			 // 
			 // Column2
			 // 
			 resources.ApplyResources(this.Column2, "Column2");
			 this.Column2.Name = "Column2";
			 this.Column2.ReadOnly = true;
			 // 
			 // Column3
			 // 
			 resources.ApplyResources(this.Column3, "Column3");
			 this.Column3.Name = "Column3";
			 this.Column3.ReadOnly = true;
			 // 
			 // Column8
			 // 
			 this.Column8.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			 resources.ApplyResources(this.Column8, "Column8");
			 this.Column8.Name = "Column8";
			 this.Column8.ReadOnly = true;
			 // 
			 // $this
			 // 
			 resources.ApplyResources(this, "$this");
			 this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			 // 
			 // pgCategoriaVentana1
			 // 
			 resources.ApplyResources(pgCategoriaVentana1, "pgCategoriaVentana1");
			 pgCategoriaVentana1.IncluirTituloEnDescripcion = true;
			 pgCategoriaVentana1.NumPanel = 0;
			 pgCategoriaVentana1.Panel = this.PanelCategoria1;
			 pgCategoriaVentana1.SoloLectura = false;
			 // 
			 // pgCategoriaVentana2
			 // 
			 pgCategoriaVentana2.Descripcion = null;
			 pgCategoriaVentana2.IncluirTituloEnDescripcion = true;
			 pgCategoriaVentana2.NumPanel = 1;
			 pgCategoriaVentana2.Panel = this.PanelCategoria2;
			 pgCategoriaVentana2.SoloLectura = false;
			 resources.ApplyResources(pgCategoriaVentana2, "pgCategoriaVentana2");
			 this.Categorias.Add(pgCategoriaVentana1);
			 this.Categorias.Add(pgCategoriaVentana2);
			 this.Name = "FServicioMatrix";
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).EndInit();
			 this.PanelCategoria1.ResumeLayout(false);
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).EndInit();
			 this.PanelCategoria2.ResumeLayout(false);
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria3)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria4)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria5)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria6)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria7)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria8)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria9)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria10)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria11)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria12)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria13)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria14)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria15)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria16)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria17)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria18)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria19)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria20)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this._PanelFondo)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.listaDispositivos)).EndInit();
			 ((System.ComponentModel.ISupportInitialize)(this.listaSucesos)).EndInit();
			 this.ResumeLayout(false);
		}
		#endregion
	}
}
