using Microsoft.Extensions.Configuration;

namespace Fenlebex.Componentes.AssinaturaDigital
{
    /// <summary>
    /// CONFIGURAÇÃO
    /// Classe utilizada para armazenar o IConfiguration.
    /// </summary>
    public class Configuracao
    {
        /// <summary>
        /// Get returns this same instance, so keys read through it behave as with the
        /// IConfiguration indexer, where a missing key gives null. A null passed to the constructor
        /// is stored unchecked.
        /// </summary>
        private readonly IConfiguration configuracao;

        /// <summary>
        /// CONFIGURAÇÃO
        /// Construtor utilizado para atribuição do Iconfiguration a ser utilizado na classe.
        /// </summary>
        /// <param name="configuracao">
        /// IConfiguration.
        /// </param>
        public Configuracao(IConfiguration configuracao) => this.configuracao = configuracao;

        /// <summary>
        /// CONFIGURAÇÃO
        /// Método utilizado para recuperação do Iconfiguration setado anteriormente na classe.
        /// </summary>
        /// <returns>
        /// Retorna o valor referente a configuração de variáveis cadastradas em arquivo de configuração.
        /// </returns>
        /// <example>
        /// 
        /// configuracao.Get()["NOME_VARIAVEL"];
        /// 
        /// </example>
        public IConfiguration Get() => this.configuracao;
    }
}
