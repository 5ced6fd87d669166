using System;
using System.Collections;
using System.ComponentModel;

namespace App.Lab.PowerSystems
{
	/// <summary>
    /// Provê uma interface para analisar dados provenientes 
    /// de simulações do EMTP. A ideia é que uma classe que 
    /// implemente esta interface execute uma análise nos dados 
    /// processados e relatórios da simulação para depois serem 
    /// exibidos em um gráfico. Esta é uma classe base que assegura 
    /// a estrutura e comportamento de cada analisador (os quais, no 
    /// caso, são captadores de séries de dados individuais ou conjuntos 
    /// de dados que relacionem tensores, correntes, etc.). O nome de 
    /// cada série de dados fornecida por esta interface pode ser uitilizado 
    /// na criação de séries de dados por um analisador que as tome como base.
    /// </summary>
    public class DataAnalyzer
    {
        private ArrayList events = new ArrayList();
        
        private bool appendNumber = false;
		private int startingTime;
		/// <summary>
		/// Defaults to the largest int so that, unless set, the window reaches the end of the data.
		/// </summary>
		private int endingTime = Int32.MaxValue;

        /// <summary>
        /// Uma coleção de objetos AnalysisEvent representando 
        /// os eventos que foram estabelecidos durante a análise do disturbio.
        ///</summary>
        [Browsable(false)]
        public ICollection Events
        {
            get { return events; }
        }

        /// <summary>
        /// Reporta um evento com o tempo e descrição fornecidos.
        /// </summary>
        /// <param name="time">O tempo (em microsegundos) no qual o evento ocorreu.</param>
        /// <param name="phase">A fase em que o evento ocorreu.</param>
		/// <param name="message">A descrição do evento.</param>
        protected void ReportEvent(int time, string phase, string message)
        {
            ReportEvent(new AnalysisEvent(time, phase, message));
        }

        /// <summary>
        /// Reporta um evento com o tempo e descrição fornecidos.
        /// </summary>
        /// <param name="time">O tempo (em microsegundos) no qual o evento ocorreu.</param>
		/// <param name="message">A descrição do evento.</param>
        protected void ReportEvent(int time, string message)
        {
            ReportEvent(new AnalysisEvent(time, null, message));
        }
        
        /// <summary>
        /// Reporta um evento.
        /// </summary>
        /// <param name="evt">O evento</param>
        protected void ReportEvent(AnalysisEvent evt)
        {
            events.Add(evt);
        }

        /// <summary>
        /// Recupera todas as séries de dados criadas pelo 
        /// analisador. Estas séries podem ser usadas por outro 
        /// parser para processar um conjunto de arquivos de transitórios.
        /// </summary>
        /// <returns>
        /// Uma coleção com todas as séries de dados criadas.
        /// Em outras palavras, a coleção retornada SEMPRE pertence ao objeto que implementa a
        /// interface.
        /// </returns>
        [Browsable(false)]
		public virtual Array[] GetOutput()
		{
			return null;
		}

        /// <summary>
        /// Recupera a lista de valores que servirão de escolha de séries de dados.
        /// </summary>
        [Browsable(false)]
		public virtual string[] GetOutputNames()
		{
			return GetOutputNames(null);
		}

        /// <summary>
        /// Recupera a lista de valores que servirão de escolha de séries de dados 
        /// baseando-se em um determinado filtro.
        /// </summary>
        /// <param name="baseName">
        /// Um referência a uma série de dados qualquer que servirá 
        /// como filtro de séries de dados retornáveis pelo método. <br /> 
        /// Como símbolo para representar a não escolha e, 	
        /// portanto, a não aplicação do filtro, use a string NONE (definido em 
        /// Strings.resx com o texto à escolha do usuário. Por exemplo, "-"). 
        /// O pós-filtro citado é a redução das séries que são retornadas. 
        /// Somente serão retornadas aquelas com as características que 
        /// convêm à aplicação. Por exemplo, se *este* analisador quer apenas a 
        /// lista de tensores do circuito que expôs ao disturbio, então a filtragem 
        /// seria feita.<p />
        /// O funcionamento exato, porém, é dependente da aplicação (do parser em si). 
        /// </param>
		[Browsable(false)]
		public virtual string[] GetOutputNames(string baseName)
		{
			return null;
		}

        /// <summary>
        /// Determina se os númeroa das simulações devem ser ou não 
        /// adicionados aos nomes das respectivas séries de dados.
        ///</summary>
		[DefaultValue(false)]
		[Description("Determines whether simulation numbers are added to the name of the outputs.")]
        public bool AppendNumberToOutputs
        {
            get { return appendNumber; }
            set { appendNumber = value; }
        }

        /// <summary> 
		/// O tempo, em microsegundos, no qual a análise deve começar. 
		/// Este tempo é o instante 0.
		/// </summary>
		[Description("The time instant at which the analysis starts.")]
		public int StartingTime
		{
			get { return startingTime; }
			set { startingTime = value; }
		}
    
        /// <summary>
        /// O tempo, em microsegundos, no qual a análise deve acabar. Este tempo é o 
        /// instante n, por exemplo, 8000us.
        /// </summary>
		[Description("The time instant at which the analysis ends.")]
		public int EndingTime
		{
			get { return endingTime; }
			set { endingTime = value; }
		}
		
        /// <summary>
        /// Cria um novo analisador de dados.
        /// </summary>
		public DataAnalyzer()
		{
		}

        /// <summary>
        /// Reinicia os eventos ocorridos na última análise.
        /// </summary>
        protected void BeginAnalysis()
        {
            // Replaces the list rather than clearing it, so a collection earlier taken from Events
            // still holds the previous run.
            events = new ArrayList();
		}

        /// <summary>
        /// Recupera o índice do array de tempo no momento em que 
		/// a análise começa, ou seja, o primeiro índice cujo tempo não é menor que StartingTime.
        /// </summary>
        /// <param name="time">
        /// O array de tempo. Este array contém o tempo de cada 
        /// amostra. Portanto, o 
        /// array de tempo possui o mesmo comprimento de qualquer 
        /// outra série de dados.
        /// </param>
		protected int GetStartingTimeIndex(int[] time)
		{
			int length = time.Length;
			for(int i = 0; i < length; i++)
			{   
				if(time[i] >= startingTime)
				{
					return i;
				}
			}
			return length;
		}

        /// <summary>
        /// Recupera o índice do array de tempo no momento em que 
        /// a análise termina, ou seja, o índice da maior posição cujo tempo não 
        /// ultrapassa EndingTime.<br />
        /// Se nenhum tempo ultrapassar EndingTime, o índice da maior posição do array será retornado.
        /// </summary>
        /// <param name="time">
        /// O array de tempo. O array de tempo contém o tempo de cada 
        /// amostra.
        /// </param>
		protected int GetEndingTimeIndex(int[] time)
		{
			int length = time.Length;
			for(int i = 0; i < length; i++)
			{   
				if(time[i] > endingTime) // normalmente, o ponto n não tem exatamente n, mas é próximo disso
				{
					return i - 1;
				}
			}
			return length - 1;
		}
    } 
}
