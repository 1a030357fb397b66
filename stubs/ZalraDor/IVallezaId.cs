// Stand-in for the ID-document and passport scanner ActiveX control's interop interface
// (ZalraDor.IVallezaId), which only its vendor's Windows COM registration supplies. It holds the
// members exactly as AxZalraDor.AxVallezaIdAx calls them; nothing here implements them, since under
// Mono AxHost never creates or attaches the control.
namespace ZalraDor
{
    /// <summary>
    /// Declared without the ComImport and Guid attributes that a type-library interop interface
    /// carries, so it cannot be bound to a COM object.
    /// </summary>
    public interface IVallezaId
    {
        string VALLEZAGetParamW(string section, string keyName);
        int VALLEZASetParam(string section, string keyName, string value);
        int VALLEZASetParamW(string section, string keyName, string value);
        string VALLEZAGetError(int codigoError);
        string VALLEZAGetErrorW(int codigoError);
        int VALLEZARegisterProductEx(int tipoProducto, string codigoRegistro);
        int VALLEZARegisterProductExW(int tipoProducto, string codigoRegistro);
        int VALLEZAGetDocumentSCard(int tipoDocumento);
        string VALLEZAGetSCardError();
        string VALLEZAGetSCardErrorW();
        string VALLEZAGetNumeroDocumento();
        int VALLEZAGetDocument(int tipoDocumento, int nuevoScaneo);
        string VALLEZAGetNumeroPassaporte();
        string VALLEZAGetTipoDocumento();
        string VALLEZAGetApellido1();
        string VALLEZAGetApellido2();
        string VALLEZAGetNombre();
        string VALLEZAGetSexo();
        string VALLEZAGetPais();
        string VALLEZAGetNacionalidad();
        string VALLEZAGetDomicilio1();
        string VALLEZAGetDomicilio2();
        string VALLEZAGetDomicilio3();
        string VALLEZAGetLocalidadNacimiento();
        string VALLEZAGetProvinciaNacimiento();
        string VALLEZAGetHijoDe();
        string VALLEZAGetFechaNacimiento();
        string VALLEZAGetFechaValidez();
        string VALLEZAGetFechaExpedicion();
        string VALLEZAGetOCRB();
        string VALLEZAGetFicheroImagen1();
        string VALLEZAGetFicheroImagen2();
        string VALLEZAGetFicheroFotografia();
        int VALLEZADoOperation(int operation, int showDialog);
        void VALLEZASetFicheroImagen1(string fichero);
        void VALLEZASetFicheroImagen2(string fichero);
        void VALLEZASetFicheroImagen1W(string fichero);
        void VALLEZASetFicheroImagen2W(string fichero);
        string VALLEZAGetNumeroDeSerie();
        int VALLEZARegistrarProducto(string codigo);
        int VALLEZARegistrarProductoW(string codigo);
        string VALLEZAGetParam(string section, string keyName);
    }
}
