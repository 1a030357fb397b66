using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using BD;
using PAComun;
using PAComun.SistemaAvisos;
using PAComun.ConfiguracionRecursosXML;
using static Servicio_IntegracionMovil.Servicio_IntegracionMovil;

namespace Servicio_IntegracionMovil
{
    class ListaAlarmas
    {
        private List<ClaveValor> alarmas = new List<ClaveValor>();
        private List<ClaveValor> tokens = new List<ClaveValor>();


        public void clearAlarmsList()
        {
            alarmas.Clear();
        }

        public void clearTokensList()
        {
            tokens.Clear();
        }

        public List<ClaveValor> getAlarmsList()
        {
            return alarmas;
        }

        public List<ClaveValor> getTokensList()
        {
            return tokens;
        }

        public List<ClaveValor> getAlarm(string id)
        {
            try
            {
                //si encuentro alguna alarma con esa id, retornamos esa, si no retornamos una lista vacía
                return (List<ClaveValor>)alarmas
                    .Where(x => x.getClave().Equals(id))
                    .FirstOrDefault().getValor();
            }
            catch(Exception)
            {
                return new List<ClaveValor>();
            }
        }

        public List<string> getTokens(string id)
        {
            var retorno = tokens
                    .Where(x => x.getClave().Equals(id))
                    .FirstOrDefault();
            if (retorno != null)
                return (List<string>)retorno.getValor();
            return new List<string>();
        }



        public void insertOrUpdateAlarm(List<ClaveValor> alarma)
        {
            string clave = (string)alarma
               .Where(x => x.getClave().Equals("id"))
               .FirstOrDefault().getValor();
            delete(clave,false);

            alarmas.Add(new ClaveValor(clave, alarma)); 
        }

        // Nos viene con un id y las personasFcm a las que tenemos que notificar de la alarma (estas variables son tipo string!)
        public void instertTokens(List<string> tokensList, string id)
        {
            tokens.Add(new ClaveValor(id, tokensList));
        }

        // Borra la alarma de la lista
        public void delete(string id, bool deleteToken)
        {
            if (alarmas.Count > 0)
            {
                //si alarmAux tiene un valor es que alarmAux contiene alarma con esa id, sino no lo tiene y no se borra nada
                ClaveValor alarmaAux = alarmas
                    .Where(x => x.getClave().Equals(id))
                    .FirstOrDefault();

                if (alarmaAux != null)
                {
                  alarmas.Remove(alarmaAux);
                }

                // Además, borra las "Personas" (tokens) de esa lista que tenían esa Alarma, pq ya no tiene sentido, y de paso se evita el bug que te hace saltar 2 alarmas.
                if (deleteToken){
                    ClaveValor tokenAux = tokens
                        .Where(x => x.getClave().Equals(id))
                        .FirstOrDefault();
                    if(tokenAux != null)
                    {                        
                        tokens.Remove(tokenAux);
                    }
                }
            }
        }
        
            
    }
}
