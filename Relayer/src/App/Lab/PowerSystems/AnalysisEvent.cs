namespace App.Lab.PowerSystems
{
	/// <summary>
	/// Representa um evento estabelecido por uma análise (veja o campo Events <see cref="DataAnalyzer" />).
	/// </summary>
	public class AnalysisEvent
	{
        private int time;
        private string description;
        private string phase;

        /// <summary>
        /// O instante (no tempo) no qual o evento ocorreu.
        /// </summary>
        public int Time
        {
            get { return time; }
        }

        /// <summary>
        /// A descrição do evento.
        /// </summary>
        public string Message
        {
            get { return description; }
        }

        /// <summary>
        /// A fase em que ocorreu o evento.
        /// </summary>
        public string Phase
        {
            get { return phase; }
        }
        
			/// <summary>
        /// Cria um novo evento com o tempo, fase e descrição fornecidas. 
        /// </summary>
        /// <param name="time"></param>
        /// <param name="phase"></param>
        /// <param name="message"></param>
        public AnalysisEvent(int time, string phase, string message)
        {   
            this.time = time;
            this.phase = phase;
            description = message;
        }      
	}
}
