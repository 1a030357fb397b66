/*
 * Hosts a COM ActiveX control in a Windows Forms AxHost so that forms can place it and call its
 * members from managed code. AxHost creates the control from its class id and then runs the
 * AttachInterfaces override, which casts the live object to ZalraDor.IVallezaId and keeps it in
 * one field. Every public method first checks that field and throws InvalidActiveXStateException
 * while it is null. Otherwise it forwards its arguments unchanged and returns the control's result
 * as is. The class holds no other state, so any state behind the getters belongs to the control,
 * not to this wrapper.
 */
namespace AxZalraDor
{


    /// <summary>
    /// Lets the designer list this control. The ClsidAttribute below carries the same class id that
    /// the constructor passes to AxHost, so the two must change together.
    /// </summary>
    [System.ComponentModel.DesignTimeVisibleAttribute(true)]
    [System.Windows.Forms.AxHost.ClsidAttribute("{95592006-9390-43a8-8d40-0a5c161fccbc}")]
    public class AxVallezaIdAx : System.Windows.Forms.AxHost
    {

        /// <summary>
        /// Assigned only in AttachInterfaces. It stays null until the control has been created, and
        /// stays null for good if the cast there fails; every method below tests it before
        /// forwarding.
        /// </summary>
        private ZalraDor.IVallezaId ocx;
        
        /// <summary>
        /// The string is the ClsidAttribute value above without its braces. No control exists yet
        /// when construction ends, so ocx is still null and any member call made now throws.
        /// </summary>
        public AxVallezaIdAx() : 
                base("95592006-9390-43a8-8d40-0a5c161fccbc")
        {
        }
        
        /// <summary>
        /// Reads one setting chosen by a section and key name pair. The string comes back with no
        /// trimming or null check on this side. VALLEZAGetParam below takes the same two arguments.
        /// </summary>
        public virtual string VALLEZAGetParamW(string section, string keyName)
        {
            // Guard shared by every member. A call made before the control exists, or after
            // AttachInterfaces failed, ends here rather than in a NullReferenceException.
            if ((this.ocx == null))
            {
                // The exception names this member and marks the failure as a method invocation, so
                // a caller can tell which wrapper met the missing control.
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetParamW", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // This is a COM call. Any error the control raises comes back through interop as an
            // exception, and nothing here catches it.
            return this.ocx.VALLEZAGetParamW(section, keyName);
        }
        
        /// <summary>
        /// Writes one setting and returns the control's int unchanged. This class gives the number
        /// no meaning of its own.
        /// </summary>
        public virtual int VALLEZASetParam(string section, string keyName, string value)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZASetParam", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // section, keyName and value go through untouched; no null or empty check happens on
            // this side.
            return this.ocx.VALLEZASetParam(section, keyName, value);
        }
        
        /// <summary>
        /// Counterpart of VALLEZASetParam with the same arguments, forwarded to the control's W
        /// member.
        /// </summary>
        public virtual int VALLEZASetParamW(string section, string keyName, string value)
        {
            // Same null guard as every member. The exception text uses the W name, so it can be
            // told apart from a failure in VALLEZASetParam.
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZASetParamW", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZASetParamW(section, keyName, value);
        }
        
        /// <summary>
        /// codigoError is passed as is, with no range check, so any int, zero and negatives
        /// included, reaches the control.
        /// </summary>
        public virtual string VALLEZAGetError(int codigoError)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetError", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The string is returned exactly as the control gives it.
            return this.ocx.VALLEZAGetError(codigoError);
        }
        
        /// <summary>
        /// W twin of VALLEZAGetError. Both exist side by side, and this class does not choose
        /// between them.
        /// </summary>
        public virtual string VALLEZAGetErrorW(int codigoError)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetErrorW", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetErrorW(codigoError);
        }
        
        /// <summary>
        /// tipoProducto and codigoRegistro reach the control as given. The int result is returned
        /// without being interpreted.
        /// </summary>
        public virtual int VALLEZARegisterProductEx(int tipoProducto, string codigoRegistro)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZARegisterProductEx", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZARegisterProductEx(tipoProducto, codigoRegistro);
        }
        
        /// <summary>
        /// W twin of VALLEZARegisterProductEx, with identical arguments and the same guard.
        /// </summary>
        public virtual int VALLEZARegisterProductExW(int tipoProducto, string codigoRegistro)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZARegisterProductExW", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZARegisterProductExW(tipoProducto, codigoRegistro);
        }
        
        /// <summary>
        /// The tipoDocumento number is not validated here; the control's int result is returned
        /// unchanged.
        /// </summary>
        public virtual int VALLEZAGetDocumentSCard(int tipoDocumento)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetDocumentSCard", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetDocumentSCard(tipoDocumento);
        }
        
        /// <summary>
        /// Takes no arguments, so whatever string it returns reflects state kept inside the
        /// control, not anything this wrapper holds.
        /// </summary>
        public virtual string VALLEZAGetSCardError()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetSCardError", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetSCardError();
        }
        
        /// <summary>
        /// W twin of VALLEZAGetSCardError, with the same guard and no arguments.
        /// </summary>
        public virtual string VALLEZAGetSCardErrorW()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetSCardErrorW", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetSCardErrorW();
        }
        
        /// <summary>
        /// From here on, the parameterless string getters all share one shape: guard, then return
        /// the control's value unchanged. None caches its value, so each call is a fresh COM round
        /// trip.
        /// </summary>
        public virtual string VALLEZAGetNumeroDocumento()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetNumeroDocumento", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetNumeroDocumento();
        }
        
        /// <summary>
        /// Two ints are forwarded in order, tipoDocumento then nuevoScaneo. This wrapper gives
        /// neither a meaning and returns the control's int.
        /// </summary>
        public virtual int VALLEZAGetDocument(int tipoDocumento, int nuevoScaneo)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetDocument", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // Argument order must match the interface member. Swapping the two would still
            // compile, since both are int.
            return this.ocx.VALLEZAGetDocument(tipoDocumento, nuevoScaneo);
        }
        
        /// <summary>
        /// Like the other getters, it passes the string back with no trimming, parsing or null
        /// handling.
        /// </summary>
        public virtual string VALLEZAGetNumeroPassaporte()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetNumeroPassaporte", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetNumeroPassaporte();
        }
        
        public virtual string VALLEZAGetTipoDocumento()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetTipoDocumento", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetTipoDocumento();
        }
        
        /// <summary>
        /// Paired by number with VALLEZAGetApellido2 below. Each is a separate COM call, so reading
        /// both costs two round trips.
        /// </summary>
        public virtual string VALLEZAGetApellido1()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetApellido1", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetApellido1();
        }
        
        public virtual string VALLEZAGetApellido2()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetApellido2", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetApellido2();
        }
        
        public virtual string VALLEZAGetNombre()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetNombre", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetNombre();
        }
        
        public virtual string VALLEZAGetSexo()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetSexo", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetSexo();
        }
        
        public virtual string VALLEZAGetPais()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetPais", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetPais();
        }
        
        public virtual string VALLEZAGetNacionalidad()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetNacionalidad", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetNacionalidad();
        }
        
        /// <summary>
        /// The three numbered getters that follow differ only in which interface member they call.
        /// </summary>
        public virtual string VALLEZAGetDomicilio1()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetDomicilio1", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetDomicilio1();
        }
        
        public virtual string VALLEZAGetDomicilio2()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetDomicilio2", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetDomicilio2();
        }
        
        public virtual string VALLEZAGetDomicilio3()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetDomicilio3", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetDomicilio3();
        }
        
        public virtual string VALLEZAGetLocalidadNacimiento()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetLocalidadNacimiento", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetLocalidadNacimiento();
        }
        
        public virtual string VALLEZAGetProvinciaNacimiento()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetProvinciaNacimiento", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetProvinciaNacimiento();
        }
        
        public virtual string VALLEZAGetHijoDe()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetHijoDe", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetHijoDe();
        }
        
        /// <summary>
        /// Returns a string, not a parsed value; any conversion is left to the caller.
        /// </summary>
        public virtual string VALLEZAGetFechaNacimiento()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetFechaNacimiento", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetFechaNacimiento();
        }
        
        public virtual string VALLEZAGetFechaValidez()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetFechaValidez", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetFechaValidez();
        }
        
        public virtual string VALLEZAGetFechaExpedicion()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetFechaExpedicion", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetFechaExpedicion();
        }
        
        public virtual string VALLEZAGetOCRB()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetOCRB", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetOCRB();
        }
        
        /// <summary>
        /// Paired by name with VALLEZASetFicheroImagen1 below. This class keeps no copy, so a value
        /// set there shows up here only if the control returns it.
        /// </summary>
        public virtual string VALLEZAGetFicheroImagen1()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetFicheroImagen1", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetFicheroImagen1();
        }
        
        public virtual string VALLEZAGetFicheroImagen2()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetFicheroImagen2", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetFicheroImagen2();
        }
        
        public virtual string VALLEZAGetFicheroFotografia()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetFicheroFotografia", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetFicheroFotografia();
        }
        
        /// <summary>
        /// Forwards an operation number and showDialog, then returns the control's int. showDialog
        /// is an int, not a bool, so whatever value is given, nonzero or not, is passed through
        /// unchanged.
        /// </summary>
        public virtual int VALLEZADoOperation(int operation, int showDialog)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZADoOperation", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZADoOperation(operation, showDialog);
        }
        
        /// <summary>
        /// A void member, so there is no return code to check. A failure can only show up as an
        /// exception from the COM call.
        /// </summary>
        public virtual void VALLEZASetFicheroImagen1(string fichero)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZASetFicheroImagen1", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // fichero is forwarded without any check that it is non-null or names an existing
            // file.
            this.ocx.VALLEZASetFicheroImagen1(fichero);
        }
        
        public virtual void VALLEZASetFicheroImagen2(string fichero)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZASetFicheroImagen2", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.VALLEZASetFicheroImagen2(fichero);
        }
        
        /// <summary>
        /// W counterpart of VALLEZASetFicheroImagen1 with the same argument, forwarded to the
        /// control's W member.
        /// </summary>
        public virtual void VALLEZASetFicheroImagen1W(string fichero)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZASetFicheroImagen1W", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The W member receives the same managed string; any difference in how it is handled
            // lies on the control side.
            this.ocx.VALLEZASetFicheroImagen1W(fichero);
        }
        
        /// <summary>
        /// Same pattern as VALLEZASetFicheroImagen1W, for the second numbered member.
        /// </summary>
        public virtual void VALLEZASetFicheroImagen2W(string fichero)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZASetFicheroImagen2W", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.VALLEZASetFicheroImagen2W(fichero);
        }
        
        /// <summary>
        /// A parameterless getter like the others; its result is not cached.
        /// </summary>
        public virtual string VALLEZAGetNumeroDeSerie()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetNumeroDeSerie", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetNumeroDeSerie();
        }
        
        /// <summary>
        /// Single-code registration, separate from VALLEZARegisterProductEx, which also takes a
        /// product type.
        /// </summary>
        public virtual int VALLEZARegistrarProducto(string codigo)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZARegistrarProducto", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // codigo is forwarded unchecked, and the int result comes back as the control returns
            // it.
            return this.ocx.VALLEZARegistrarProducto(codigo);
        }
        
        /// <summary>
        /// W twin of VALLEZARegistrarProducto, with the same single argument and guard.
        /// </summary>
        public virtual int VALLEZARegistrarProductoW(string codigo)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZARegistrarProductoW", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZARegistrarProductoW(codigo);
        }
        
        /// <summary>
        /// Same arguments as VALLEZAGetParamW but forwarded to the control's non-W member.
        /// </summary>
        public virtual string VALLEZAGetParam(string section, string keyName)
        {
            // Identical to the other members in its guard and forwarding; only the interface
            // member called differs from VALLEZAGetParamW.
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VALLEZAGetParam", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.VALLEZAGetParam(section, keyName);
        }
        
        /// <summary>
        /// AxHost calls this once it has created the underlying ActiveX object. It is the only
        /// place where ocx is assigned.
        /// </summary>
        protected override void AttachInterfaces()
        {
            // Any exception from GetOcx or the cast is swallowed and leaves ocx null. Every later
            // call then fails with InvalidActiveXStateException rather than failing at creation
            // time.
            try
            {
                // The cast succeeds only if the created object implements ZalraDor.IVallezaId. If
                // it does not, the InvalidCastException is caught just below.
                this.ocx = ((ZalraDor.IVallezaId)(this.GetOcx()));
            }
            catch (System.Exception)
            {
            }
        }
    }
}
